using System.Text;

/// <summary>
/// Text helpers of the sanitize runner (TextSanitizers).
/// </summary>
internal static class TextHelpers
{
    /// <summary>
    /// Appends the rest of text, from index on, to builder: an unclosed '&lt;' and all that
    /// follows it is kept as it is.
    /// </summary>
    internal static void AppendRest(StringBuilder builder, string text, int index)
    {
        builder.Append(text, index, text.Length - index);
    }
}
