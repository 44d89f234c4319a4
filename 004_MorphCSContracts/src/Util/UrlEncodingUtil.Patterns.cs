namespace Morph.CSContracts.Util;

public static partial class UrlEncodingUtil
{
    /// <summary>
    /// The characters that may not stand unescaped in a URL: control characters and the space, the double quote,
    /// angle brackets, backslash, caret, backquote, braces and the vertical bar.
    /// </summary>
    private const string IllegalUrlCharsPattern = @"[\x00-\x20""<>\\^`{|}\x7F]";
}
