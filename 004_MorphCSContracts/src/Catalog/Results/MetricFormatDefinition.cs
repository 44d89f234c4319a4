namespace Morph.CSContracts.Catalog.Results;

public class MetricFormatDefinition
{
    /// <summary>
    /// New instances default to no formatting and no scaling, with 2 decimal places. The separators
    /// and negative format start at their enums' zero values.
    /// </summary>
    private bool _noFormatting = true;
    private DecimalSeparator _decimalSeparator;
    /// <summary>
    /// The setter accepts any int, including negative values.
    /// </summary>
    private int _decimalPlaces = 2;
    private ThousandSeparator _thousandSeparator;
    private NegativeNumberFormat _negativeNumberFormat;
    private bool _noScaling = true;
    /// <summary>
    /// The scaling prefixes keep these defaults even when NoScaling is true.
    /// </summary>
    private string _thousandsScalingPrefix = "$0K";
    private string _millionsScalingPrefix = "$0M";
    private string _billionsScalingPrefix = "$0B";
    /// <summary>
    /// The custom prefix and postfix start empty rather than null.
    /// </summary>
    private string _numberCustomPrefix = string.Empty;
    private string _numberCustomPostfix = string.Empty;

    public MetricFormatDefinition()
    {
    }

    public bool NoFormatting
    {
        get => _noFormatting;
        set => _noFormatting = value;
    }

    public DecimalSeparator DecimalSeparator
    {
        get => _decimalSeparator;
        set => _decimalSeparator = value;
    }

    public int DecimalPlaces
    {
        get => _decimalPlaces;
        set => _decimalPlaces = value;
    }

    public ThousandSeparator ThousandSeparator
    {
        get => _thousandSeparator;
        set => _thousandSeparator = value;
    }

    public NegativeNumberFormat NegativeNumberFormat
    {
        get => _negativeNumberFormat;
        set => _negativeNumberFormat = value;
    }

    public bool NoScaling
    {
        get => _noScaling;
        set => _noScaling = value;
    }

    public string ThousandsScalingPrefix
    {
        get => _thousandsScalingPrefix;
        set => _thousandsScalingPrefix = value;
    }

    public string MillionsScalingPrefix
    {
        get => _millionsScalingPrefix;
        set => _millionsScalingPrefix = value;
    }

    public string BillionsScalingPrefix
    {
        get => _billionsScalingPrefix;
        set => _billionsScalingPrefix = value;
    }

    public string NumberCustomPrefix
    {
        get => _numberCustomPrefix;
        set => _numberCustomPrefix = value;
    }

    public string NumberCustomPostfix
    {
        get => _numberCustomPostfix;
        set => _numberCustomPostfix = value;
    }
}
