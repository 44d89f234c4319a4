using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Various string helpers.
    /// </summary>
    public static partial class StringUtil
    {
        /// <summary>
        /// Iterates over a sequence, and appends a frequency counter to any duplicate.
        /// </summary>
        /// <param name="strings">The input sequence.</param>
        /// <param name="toLower">if set to <c>true</c>, converts each sequence element to lower case.</param>
        /// <returns></returns>
        public static IEnumerable<string> AddCountersToDuplicates(this IEnumerable<string?> strings, bool toLower = false)
        {
            Dictionary<string, int> counts = [];
            foreach (string? s in strings)
            {
                string? n = toLower ? s?.ToLower() : s;
                if (n is null)
                {
                    // Null entries pass through unchanged and are not counted, so the output keeps
                    // the same length and order as the input.
                    yield return null!;
                    continue;
                }

                // A suffixed name can itself already be taken, so the loop keeps appending until
                // it finds a free name. For example, "a", "a", "a" gives "a", "a (2)", "a (3)",
                // and a later "a (2)" becomes "a (2) (2)".
                while (counts.TryGetValue(n, out int c))
                {
                    counts[n] = ++c;
                    n = $"{n} ({c})";
                }

                // Register the final name too, so a later input equal to it also gets a counter.
                counts[n] = 1;
                yield return n;
            }
        }

        /// <summary>
        /// Yields each character of a string, preceding any separator or escape character with the escape character.
        /// </summary>
        /// <param name="text">The input string.</param>
        /// <param name="separateChar">The separator character.</param>
        /// <param name="escapeChar">The escape character.</param>
        /// <returns>The escaped characters.</returns>
        private static IEnumerable<char> EscapeChars(string text, char separateChar, char escapeChar)
        {
            foreach (char c in text)
            {
                // Escaping both the separator and the escape character lets SplitAndUnescape
                // restore the original text, as long as the escape character matches the one
                // GetEscapeChar gives.
                if (c == separateChar || c == escapeChar)
                {
                    yield return escapeChar;
                }

                yield return c;
            }
        }

        /// <summary>
        /// Splits a string at a separator character (honouring escapes) and returns the fragments as consecutive key/value pairs.
        /// Nothing is returned if the string is blank or the number of fragments is odd.
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <param name="separateChar">The separator character.</param>
        /// <returns>The key/value pairs.</returns>
        private static IEnumerable<KeyValuePair<string, string>>? LoopSplitters(string s, char separateChar)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                yield break;
            }

            string[] strings = SplitAndUnescape(s, separateChar).ToArray();
            // Fragments are read as key/value pairs, so an odd count would leave a key without a
            // value. In that case the whole string is rejected.
            if (strings.Length < 1 || strings.Length % 2 != 0)
            {
                yield break;
            }

            for (int i = 0; i < strings.Length; i += 2)
            {
                yield return new(strings[i], strings[i + 1]);
            }
        }

        /// <summary>
        /// Yields the key and the value of every pair whose key and value are both non-blank.
        /// </summary>
        /// <param name="pairs">The input pairs.</param>
        /// <returns>Keys and values in sequence.</returns>
        private static IEnumerable<string> NonEmptyPairItems(IEnumerable<KeyValuePair<string, string>> pairs)
        {
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                // The whole pair is skipped rather than one item, so the output keeps alternating
                // key, value.
                if (string.IsNullOrWhiteSpace(pair.Key) || string.IsNullOrWhiteSpace(pair.Value))
                {
                    continue;
                }

                yield return pair.Key;
                yield return pair.Value;
            }
        }

        /// <summary>
        /// Splits a string at a separator character into fragments, treating escaped characters as regular text.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="separateChar">The split char.</param>
        /// <returns>The unescaped fragments.</returns>
        public static IEnumerable<string> SplitAndUnescape(string input, char separateChar = '=')
        {
            char escapeChar = GetEscapeChar(separateChar);
            if (string.IsNullOrEmpty(input))
            {
                yield break;
            }

            System.Text.StringBuilder sb = new();
            bool escaped = false;

            foreach (char c in input)
            {
                // The escape character itself is dropped, and whatever follows it is kept
                // literally, even an escape or separator. An escape at the very end is lost.
                if (c == escapeChar && !escaped)
                {
                    escaped = true;
                    continue;
                }

                // An unescaped separator ends the current fragment.
                if (!escaped && c == separateChar)
                {
                    yield return sb.ToString();
                    sb.Clear();
                    continue;
                }

                sb.Append(c);
                escaped = false;
            }

            // A trailing separator yields no empty last fragment, so "k=" gives one fragment and
            // LoopSplitters then returns nothing for it.
            if (sb.Length > 0)
            {
                yield return sb.ToString();
            }
        }
    }
}
