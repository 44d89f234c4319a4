/*
 * Describes one speed dial entry that points at a catalog item. It holds the item id, the label
 * and display name, the icon fields and the result type, and it records whether non-default
 * parameters are used and whether the user is prompted for them. It also carries a missing flag,
 * separate from the incomplete flag and the configuration error. Every member is a plain stored
 * value.
 */
namespace Morph.CSContracts.Boards.SpeedDial;

public class SpeedDialCatalogItem : BoardSectionItem, IBoardItemCanBeIncomplete
{
    /// <summary>
    /// Nullable, yet the constructor sets Guid.Empty, so a new item holds an empty Guid rather than
    /// null; code testing for an unset id sees Guid.Empty unless null is assigned later.
    /// </summary>
    private Guid? _catalogItemId;

    private string _label;

    /// <summary>
    /// This flag and PromptForParameters are independent booleans, and both start as false.
    /// </summary>
    private bool _useNonDefaultParameters;

    private bool _promptForParameters;

    /// <summary>
    /// Starts as an empty list; the setter replaces the instance, so a caller holding the old list
    /// keeps a detached copy that no longer affects the item.
    /// </summary>
    private List<Morph.CSContracts.Boards.SpeedDial.SpeedDialCatalogParameter> _parameters;

    /// <summary>
    /// Kept apart from _isIncomplete, so an entry can be flagged missing, incomplete, both or
    /// neither; both start as false.
    /// </summary>
    private bool _isMissing;

    private string _displayName;

    /// <summary>
    /// The constructor gives no default, so ResultType is null until assigned.
    /// </summary>
    private Morph.CSContracts.Catalog.CatalogResultType? _resultType;

    private string _iconName;

    /// <summary>
    /// Unlike IconName, which starts as an empty string, Icon stays null until set.
    /// </summary>
    private string? _icon;

    private bool _isIncomplete;

    private string? _configurationError;

    public SpeedDialCatalogItem()
    {
        _catalogItemId = Guid.Empty;
        _label = String.Empty;
        _parameters = new List<Morph.CSContracts.Boards.SpeedDial.SpeedDialCatalogParameter>();
        _displayName = String.Empty;
        _iconName = String.Empty;
    }

    public Guid? CatalogItemId
    {
        get
        {
            return _catalogItemId;
        }
        set
        {
            _catalogItemId = value;
        }
    }

    public string Label
    {
        get
        {
            return _label;
        }
        set
        {
            _label = value;
        }
    }

    public bool UseNonDefaultParameters
    {
        get
        {
            return _useNonDefaultParameters;
        }
        set
        {
            _useNonDefaultParameters = value;
        }
    }

    public bool PromptForParameters
    {
        get
        {
            return _promptForParameters;
        }
        set
        {
            _promptForParameters = value;
        }
    }

    public List<Morph.CSContracts.Boards.SpeedDial.SpeedDialCatalogParameter> Parameters
    {
        get
        {
            return _parameters;
        }
        set
        {
            _parameters = value;
        }
    }

    public bool IsMissing
    {
        get
        {
            return _isMissing;
        }
        set
        {
            _isMissing = value;
        }
    }

    public string DisplayName
    {
        get
        {
            return _displayName;
        }
        set
        {
            _displayName = value;
        }
    }

    public Morph.CSContracts.Catalog.CatalogResultType? ResultType
    {
        get
        {
            return _resultType;
        }
        set
        {
            _resultType = value;
        }
    }

    public string IconName
    {
        get
        {
            return _iconName;
        }
        set
        {
            _iconName = value;
        }
    }

    public string? Icon
    {
        get
        {
            return _icon;
        }
        set
        {
            _icon = value;
        }
    }

    public bool IsIncomplete
    {
        get
        {
            return _isIncomplete;
        }
        set
        {
            _isIncomplete = value;
        }
    }

    public string? ConfigurationError
    {
        get
        {
            return _configurationError;
        }
        set
        {
            _configurationError = value;
        }
    }
}
