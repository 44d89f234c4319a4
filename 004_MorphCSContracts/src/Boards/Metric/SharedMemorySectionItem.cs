/*
 * Holds the settings of one board item that shows a computed metric: a key string, an optional
 * display name, a format definition and the computed value, plus an incomplete flag and
 * configuration error text. The class only stores these values and does not compute, read or check
 * any of them.
 */
namespace Morph.CSContracts.Boards.Metric;

public class SharedMemorySectionItem : BoardSectionItem, IBoardItemCanBeIncomplete
{
    private string? _displayName;

    /// <summary>
    /// The constructor leaves this unassigned, so SharedMemoryKey reads as null until a caller sets
    /// it.
    /// </summary>
    private string _sharedMemoryKey;

    /// <summary>
    /// Stays null until a computed value is assigned, so an item can exist without any value.
    /// </summary>
    private Morph.CSContracts.Catalog.CatalogItemComputedMetric? _value;

    private Morph.CSContracts.Catalog.Results.MetricFormatDefinition _formatDefinition;

    private bool _isIncomplete;

    private string? _configurationError;

    public SharedMemorySectionItem()
    {
        // Only the format definition gets a default instance, so FormatDefinition is non-null on a
        // new item while the other reference fields start as null.
        _formatDefinition = new Morph.CSContracts.Catalog.Results.MetricFormatDefinition();
    }

    public string? DisplayName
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

    public string SharedMemoryKey
    {
        get
        {
            return _sharedMemoryKey;
        }
        set
        {
            _sharedMemoryKey = value;
        }
    }

    public Morph.CSContracts.Catalog.Results.MetricFormatDefinition FormatDefinition
    {
        get
        {
            return _formatDefinition;
        }
        set
        {
            _formatDefinition = value;
        }
    }

    public Morph.CSContracts.Catalog.CatalogItemComputedMetric? Value
    {
        get
        {
            return _value;
        }
        set
        {
            _value = value;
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
