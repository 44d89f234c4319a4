namespace Morph.DataServices.Aux.Text.DelimitedTextParsing;

/// <summary>
/// Receives the lines BufferedDelimitedTextParser parses.
/// </summary>
public interface IDelimitedTextValueConsumer
{
    /// <summary>
    /// One line: the values index into buffer, of which the first length chars are used. An empty
    /// line comes with length 0 and no values.
    /// </summary>
    void ConsumeLine(ref char[] buffer, int length, ReadOnlySpan<ParsedValueSpan> values);

    /// <summary>
    /// A line grew past the parser's line length limit.
    /// </summary>
    void NotifyOutOfBounds(int maxStringLength);
}
