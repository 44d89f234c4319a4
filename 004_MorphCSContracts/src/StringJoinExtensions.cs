using System.Collections.Generic;

namespace Morph.CSContracts
{
    /// <summary>
    /// string.Join in the extension form its callers write: items.StringJoin(", ").
    /// </summary>
    public static class StringJoinExtensions
    {
        public static string StringJoin(this IEnumerable<string> items, char separator)
        {
            return string.Join(separator, items);
        }

        public static string StringJoin(this IEnumerable<string> items, string separator)
        {
            return string.Join(separator, items);
        }
    }
}
