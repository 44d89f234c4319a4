using System;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Holder for the computed properties of a metric
/// that are to be displayed
/// </summary>
public class CatalogItemComputedMetric
{
    private string[] _errors = Array.Empty<string>();
    public string[] Errors
    {
        get { return _errors; }
        set { _errors = value; }
    }

    /// <summary>
    /// The text that was attempted to be converted to a decimal, if that happens.  Can be empty.
    /// </summary>
    private string? _failedValueText;
    public string? FailedValueText
    {
        get { return _failedValueText; }
        set { _failedValueText = value; }
    }

    /// <summary>
    /// The numeric value.  Can be null in the event of an error.
    /// </summary>
    private decimal? _mainValue;
    public decimal? MainValue
    {
        get { return _mainValue; }
        set { _mainValue = value; }
    }

    /// <summary>
    /// The zone representing the numeric value
    /// </summary>
    private CatalogMetricZone _zone = CatalogMetricZone.Unknown;
    public CatalogMetricZone Zone
    {
        get { return _zone; }
        set { _zone = value; }
    }

    /// <summary>
    /// The result from the main query as a string, before conversion.  Can be an empty string.
    /// </summary>
    private string? _mainValueText = null;
    public string? MainValueText
    {
        get { return _mainValueText; }
        set { _mainValueText = value; }
    }

    /// <summary>
    /// Starts as an empty array, not null.
    /// </summary>
    private decimal[] _thresholds = Array.Empty<decimal>();
    public decimal[] Thresholds
    {
        get { return _thresholds; }
        set { _thresholds = value; }
    }

    /// <summary>
    /// Whether this had an error or not
    /// </summary>
    public bool IsError
    {
        // A null Errors array counts as "no error", because null?.Length > 0 is false.
        get { return this.Errors?.Length > 0; }
    }

    /// <summary>
    /// Whether this returned no results
    /// </summary>
    public bool IsNothing
    {
        // True only when there are no errors and MainValue is null. An errored metric with no
        // value is never reported as "nothing", so the two flags are never both true.
        get { return !IsError && MainValue == null; }
    }

    /// <summary>
    /// The computed properties of our item were last updated at
    /// </summary>
    private DateTime? _lastUpdated = null;
    public DateTime? LastUpdated
    {
        get { return _lastUpdated; }
        set { _lastUpdated = value; }
    }
}
