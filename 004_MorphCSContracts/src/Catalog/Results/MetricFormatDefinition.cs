/*
 * Holds the number-formatting settings for a metric: whether formatting applies, the separators,
 * decimal places, negative-number style, scaling prefixes for thousands, millions and billions,
 * and a custom prefix and postfix. A new instance has formatting and scaling switched off and the
 * default constants already filled in. No formatting is done here; the values are stored and
 * returned as set.
 */
namespace Morph.CSContracts.Catalog.Results;

public class MetricFormatDefinition
{
    /// <summary>
    /// Both switches start true, so a fresh definition asks for neither formatting nor scaling.
    /// </summary>
    private bool _noFormatting = true;
    private DecimalSeparator _decimalSeparator;
    /// <summary>
    /// Starts at 2 even while NoFormatting is true.
    /// </summary>
    private int _decimalPlaces = NumberOfDecimalPlacesDefaultValue;
    private ThousandSeparator _thousandSeparator;
    private NegativeNumberFormat _negativeNumberFormat;
    private bool _noScaling = true;
    /// <summary>
    /// The three scaling prefixes keep their defaults even when NoScaling is true, so turning
    /// scaling on needs no further setup.
    /// </summary>
    private string _thousandsScalingPrefix = ThousandsScalingPrefixDefaultValue;
    private string _millionsScalingPrefix = MillionsScalingPrefixDefaultValue;
    private string _billionsScalingPrefix = BillionsScalingPrefixDefaultValue;
    private string _numberCustomPrefix = string.Empty;
    private string _numberCustomPostfix = string.Empty;

    /// <summary>
    /// The defaults a new definition starts with, for readers that fill a definition from elsewhere.
    /// </summary>
    public const int NumberOfDecimalPlacesDefaultValue = 2;
    public const string ThousandsScalingPrefixDefaultValue = "$0K";
    public const string MillionsScalingPrefixDefaultValue = "$0M";
    public const string BillionsScalingPrefixDefaultValue = "$0B";

    public MetricFormatDefinition()
    {
    }

    /// <summary>
    /// The number of decimal places a definition holds for the given count (the count as it is, like the setter).
    /// </summary>
    public static int AsDecimalPlaces(int decimalPlaces)
    {
        // Returns the count unchanged: 5 gives 5 and -1 gives -1, with no clamping.
        return decimalPlaces;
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
        // Takes any int, negatives included, without checking.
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
