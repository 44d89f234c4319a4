/*
 * A board section that shows a table from a source chosen by an enum, located either by a dataset
 * file path or by a catalog item id. It also carries the incomplete flag and configuration error
 * text.
 */
namespace Morph.CSContracts.Boards.Table;

public class TableSection : BoardSection, IBoardItemCanBeIncomplete
{
    /// <summary>
    /// Not set by the constructor, so Source starts at the enum's zero value.
    /// </summary>
    private Morph.CSContracts.Boards.TableSectionSource _source;

    private string _dsetFilePath;

    private Guid? _catalogItemId;

    private bool _isIncomplete;

    private string? _configurationError;

    public TableSection()
    {
        _dsetFilePath = String.Empty;
        // Starts as Guid.Empty, so a check for null alone does not detect a new, unconfigured
        // section.
        _catalogItemId = Guid.Empty;
    }

    public Morph.CSContracts.Boards.TableSectionSource Source
    {
        get
        {
            return _source;
        }
        set
        {
            _source = value;
        }
    }

    public string DsetFilePath
    {
        get
        {
            return _dsetFilePath;
        }
        set
        {
            _dsetFilePath = value;
        }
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
