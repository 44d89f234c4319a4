using System.Text;

namespace Morph.Engine
{
    /// <summary>
    /// Text helpers of the engine's sanitize module (Sanitize).
    /// </summary>
    internal static class SanitizeTextHelpers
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
}
