/*
 * A board section that shows charts taken from a source chosen by an enum. It holds a dataset file
 * path, a catalog item id and the set of chart names, plus the incomplete flag and configuration
 * error text.
 */
namespace Morph.CSContracts.Boards.Table;

public class ChartsSection : BoardSection, IBoardItemCanBeIncomplete
{
    /// <summary>
    /// Not set by the constructor, so Source starts at the enum's zero value.
    /// </summary>
    private Morph.CSContracts.Boards.ChartsSectionSource _source;

    private string _dsetFilePath;

    private Guid? _catalogItemId;

    /// <summary>
    /// A set, so a repeated chart name is stored once; the default string comparer makes names
    /// case-sensitive. It starts empty.
    /// </summary>
    private HashSet<string> _chartNames;

    private bool _isIncomplete;

    private string? _configurationError;

    public ChartsSection()
    {
        _dsetFilePath = String.Empty;
        // Starts as Guid.Empty rather than null, the same as in TableSection.
        _catalogItemId = Guid.Empty;
        _chartNames = new HashSet<string>();
    }

    public Morph.CSContracts.Boards.ChartsSectionSource Source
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

    public HashSet<string> ChartNames
    {
        get
        {
            return _chartNames;
        }
        set
        {
            _chartNames = value;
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
