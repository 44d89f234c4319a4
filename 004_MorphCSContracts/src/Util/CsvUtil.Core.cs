namespace Morph.CSContracts.Util;

/// <summary>
/// The settings and character classes the CSV readers share.
/// </summary>
public partial class CsvUtil
{
    /// <summary>
    /// The character between the values of a row (a comma unless set).
    /// </summary>
    public char Delimiter { get; set; } = ',';

    /// <summary>
    /// The character that encloses a value holding delimiters, line breaks or (doubled) quotes.
    /// </summary>
    public char Quote { get; set; } = '"';

    /// <summary>
    /// True for CR and LF.
    /// </summary>
    public static bool IsLineBreak(int character)
    {
        return character == '\r' || character == '\n';
    }

    /// <summary>
    /// The states of the SplitLine reader.
    /// </summary>
    private enum ParserState
    {
        LineStart,
        Unquoted,
        Quoted,
        AfterQuote
    }
}
