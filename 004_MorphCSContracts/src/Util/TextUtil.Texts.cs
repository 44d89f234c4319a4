namespace Morph.CSContracts.Util;

public static partial class TextUtil
{
    /// <summary>
    /// Follows the quoted decimal separator for which no default thousand separator exists.
    /// </summary>
    private const string ThomNotSupported = " has no default thousand separator";

    /// <summary>
    /// The argument that message names.
    /// </summary>
    private const string ArgName = "decimalSeparator";

    private const string DecimalSepEqualsThomSepMsg = "The decimal separator and the thousand separator must differ.";

    /// <summary>
    /// Followed by the separator in double quotes.
    /// </summary>
    private const string UnsupportedDecimalSepMsg = "Unsupported decimal separator ";
}
