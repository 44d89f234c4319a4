/*
 * A board section that embeds content tied to a catalog item. It holds a toolbar setting, an
 * evaluated URL, a list of name-value filters and an asset path, plus the incomplete flag and
 * configuration error text.
 */
namespace Morph.CSContracts.Boards.Tableau;

public class TableauSection : BoardSection, IBoardItemCanBeIncomplete
{
    /// <summary>
    /// The empty constructor leaves this null, unlike TableSection and ChartsSection, which start
    /// with Guid.Empty.
    /// </summary>
    private Guid? _catalogItemId;

    /// <summary>
    /// Starts at the enum's zero value until assigned.
    /// </summary>
    private Morph.CSContracts.Boards.TableauSectionToolbar _toolbar;

    private string? _evaluatedUrl;

    /// <summary>
    /// Not created by the constructor, so Filters returns null until a list is assigned. A list of
    /// pairs keeps their order and allows the same key more than once.
    /// </summary>
    private List<KeyValuePair<string, string>> _filters;

    private string? _assetPath;

    private bool _isIncomplete;

    private string? _configurationError;

    /// <summary>
    /// Every field keeps its language default: null for references and the nullable id, zero value
    /// for the toolbar enum, and false for the flag.
    /// </summary>
    public TableauSection()
    {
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

    public Morph.CSContracts.Boards.TableauSectionToolbar Toolbar
    {
        get
        {
            return _toolbar;
        }
        set
        {
            _toolbar = value;
        }
    }

    public string? EvaluatedUrl
    {
        get
        {
            return _evaluatedUrl;
        }
        set
        {
            _evaluatedUrl = value;
        }
    }

    public List<KeyValuePair<string, string>> Filters
    {
        get
        {
            return _filters;
        }
        set
        {
            _filters = value;
        }
    }

    public string? AssetPath
    {
        get
        {
            return _assetPath;
        }
        set
        {
            _assetPath = value;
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
