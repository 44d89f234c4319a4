/*
 * Percent-encodes and decodes strings for URLs, with '+' for spaces as an option in both
 * directions.
 */
using System.Text.RegularExpressions;

namespace Morph.CSContracts.Util;

public static partial class UrlEncodingUtil
{
    private const int MaxEscapeableCharacters = 65519;

    /// <summary>
    /// Substring test that handles null: a null source returns false, and ignoreCase selects an
    /// ordinal case-insensitive comparison.
    /// </summary>
    internal static bool Contains(this string source, string value, bool ignoreCase)
    {
        return source is not null
               && source.IndexOf(value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
    }

    /// <summary>REST API may not like these required characters being unescaped.
    /// c.f. https://github.com/php-pm/http-server/issues/50</summary>
    public static string EncodeIllegalCharacters(string s, bool encodeSpaceAsPlus = false)
    {
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }

        if (encodeSpaceAsPlus)
        {
            s = s.Replace(' ', '+');
        }

        // A double quote in the text switches to a regex pass. That pass replaces each
        // IllegalUrlCharsPattern match with '%' and the hex code of its first character, so '"'
        // becomes %22. Otherwise Uri.EscapeUriString is used. Spaces have already become '+' at
        // this point when requested.
        return s.Contains("\"", false)
            ? Regex.Replace(s, IllegalUrlCharsPattern, m => $"%{(int)m.Value[0]:X2}")
            : Uri.EscapeUriString(s);
    }

    public static string Encode(string s, bool encodeSpaceAsPlus = false)
    {
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }

        // Longer input is escaped in slices of MaxEscapeableCharacters and then joined. For
        // example, 140000 characters give ceil(2.14) = 3 slices of 65519, 65519 and 8962
        // characters.
        if (s.Length > MaxEscapeableCharacters)
        {
            string[] arr = new string[(int)Math.Ceiling(s.Length / (double)MaxEscapeableCharacters)];
            for (int i = 0; i < arr.Length; i++)
            {
                int startIndex = i * MaxEscapeableCharacters;
                int length = Math.Min(MaxEscapeableCharacters, s.Length - startIndex);
                arr[i] = Uri.EscapeDataString(s.Substring(startIndex, length));
            }

            s = string.Concat(arr);
        }
        else
        {
            s = Uri.EscapeDataString(s);
        }

        // The swap runs after escaping, so a literal '+' has already become %2B and stays distinct
        // from an encoded space.
        return encodeSpaceAsPlus ? s.Replace("%20", "+") : s;
    }

    public static string Decode(string s, bool interpretPlusAsSpace)
    {
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }

        // '+' becomes a space before unescaping, so %2B still decodes to a literal '+'.
        return Uri.UnescapeDataString(interpretPlusAsSpace ? s.Replace('+', ' ') : s);
    }
}
