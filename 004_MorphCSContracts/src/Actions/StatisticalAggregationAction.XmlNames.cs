namespace Morph.CSContracts.Actions;

/// <summary>
/// The XML names the statistical aggregation action reads and writes, each the name of its property (as the other
/// actions of its kind spell theirs); ColumnNameProperty and PercentileThresholdProperty are also the property names
/// its validation reports.
/// </summary>
public partial class StatisticalAggregationAction
{
    private const string ColumnNameAttribute = "ColumnName";
    private const string ColumnNameProperty = "ColumnName";
    private const string MedianAttribute = "Median";
    private const string PercentileAttribute = "Percentile";
    private const string PercentileThresholdProperty = "PercentileThreshold";
    private const string PercentileModeAttribute = "PercentileMode";
    private const string StandardDeviationAttribute = "StandardDeviation";
    private const string StandardErrorAttribute = "StandardError";
    private const string VarianceAttribute = "Variance";
    private const string SamplingTypeAttribute = "SamplingType";
    private const string GroupColumnsProperty = "GroupColumns";
}
