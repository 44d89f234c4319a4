using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Morph.CSContracts.Util;

/// <summary>
/// General extensions for strings
/// </summary>
public static partial class StringUtil
{
    /// <summary>
    /// Remove the leftmost<paramref name="length"/> characters from a string and return the result
    /// </summary>
    public static string RemoveLeft(string str, int length)
    {
        return str.Remove(0, length);
    }
    /// <summary>
    /// Remove the rightmost<paramref name="length"/> characters from a string and return the result
    /// </summary>
    public static string RemoveRight(string str, int length)
    {
        return str.Remove((str.Length - length), length);
    }
    /// <summary>
    /// Return the leftmost `length` characters of the current string or all of string if it is shorter
    /// </summary>
    public static string Left(string str, int length)
    {
        if (string.IsNullOrEmpty(str)) return str;
        if (str.Length <= length) return str;
        return str.Substring(0, length);
    }

    /// <summary>
    /// return the rightmost=<paramref name="length"/> largest characters of the current string
    /// </summary>
    public static string Right(string str, int length)
    {
        if (string.IsNullOrEmpty(str)) return str;
        return str.Remove(0, str.Length - length);
    }

    /// <summary>
    /// Return the remainder of a string passed a given position index;
    /// if the position is &gt; length, an empty string is returned.
    /// </summary>
    public static string RightFrom(string str, int pos)
    {
        if (pos >= str.Length) return string.Empty;
        return RemoveLeft(str, pos);
    }

    /// <summary>
    /// Returns a substring from a given length
    /// simply calls .NET Substring(pos1,pos2-pos1) method
    /// </summary>
    public static string Substring(string str, int pos1, int pos2)
    {
        return str.Substring(pos1, pos2 - pos1);
    }
    /// <summary>
    /// Returns a substring from a given length.
    /// limits both args to string length, and never returns a negative length
    /// </summary>
    public static string SafeSubstring(this string str, int pos1, int pos2)
    {
        if (string.IsNullOrEmpty(str)) return str;
        if (pos1 < 0) pos1 = 0;
        if (pos1 > str.Length) pos1 = str.Length;
        if (pos2 > str.Length) pos2 = str.Length;
        if (pos2 < pos1) pos2 = pos1;
        return str.Substring(pos1, pos2 - pos1);
    }



    /// <summary>
    /// Return a string containing the contents before <paramref name="str2"/> on its first occurrence in the
    /// current string if any, returns the full string if str2 is not found
    /// Does not return new string even if nothing changed
    /// </summary>
    public static string LeftBefore(string str, string str2)
    {
        if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(str2)) return str;
        var idx = str.IndexOf(str2);
        if (idx > 0)
            return str.Substring(0, idx);

        return str;
    }

    /// <summary>
    /// Returns a string that has the start removed if it is there. If not the input string is returned unchanged
    /// </summary>
    public static string RemoveIfStartsWith(string str, string remove)
    {
        string output = str;
        if (str?.StartsWith(remove) == true)
        {
            output = RemoveLeft(str, remove.Length);
        }
        return output;
    }
    /// <summary>
    /// Returns a string that has the end removed if it is there. If not the input string is returned unchanged
    /// </summary>
    public static string RemoveIfEndsWith(string str, string remove)
    {
        string output = str;
        if (str.EndsWith(remove))
        {
            output = RemoveRight(str, remove.Length);
        }
        return output;
    }

    public static string AbbreviateMultilineTextWithEllipsis(string text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        int idx = text.IndexOfAny(new[] { '\n', '\r', '\v', '\f' });
        if (idx > -1)
        {
            text = text.Substring(0, idx) + "...";
        }
        return text;
    }
    /// <summary>
    /// Limit a string to maximum length, and append "..." if it is longer (e.g. "short st...")
    /// </summary>
    public static string AbbreviateWithEllipsis(string str, int maxLength)
    {
        if (string.IsNullOrEmpty(str)) return str;
        if (str.Length <= maxLength) return str;
        return str.Substring(0, maxLength) + "...";
    }
    /// <summary>
    /// Make the first letter upper case
    /// </summary>
    public static string UppercaseFirst(string s)
    {
        // Check for empty string.  
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }
        char c = char.ToUpper(s[0]);
        return c + s.Substring(1);
    }
    /// <summary>
    /// Make the first letter lower case
    /// </summary>
    public static string LowercaseFirst(string s)
    {
        // Check for empty string.  
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }
        char c = char.ToLower(s[0]);
        return c + s.Substring(1);
    }

    /// <summary>
    /// Append string from if not exist at str ending
    /// </summary>
    public static string AppendIfNotEndsWith(string str, string append, bool ignoreCase = false)
    {
        string rResult = str;
        if (!str.EndsWith(append, ignoreCase, CultureInfo.InvariantCulture))
        {
            rResult += append;
        }
        return rResult;
    }


    /// <summary>
    /// prepends if the string doesn't already start with the prepend string
    /// </summary>
    public static string PrependIfNotStartsWith(string str, string prepend)
    {
        if (!str.StartsWith(prepend))
        {
            str = prepend + str;
        }
        return str;
    }
    /// <summary>
    /// Append string from if not an empty string
    /// </summary>
    public static string AppendIfNotEmpty(string str, string append)
    {
        if (string.IsNullOrEmpty(str))
        {
            return str;
        }
        return str + append;
    }
    /// <summary>
    /// Checks case insensitive if two strings are equal
    /// </summary>
    public static bool AreStringsEqualCaseInsensitive(string str1, string str2)
    {
        if (str1 == null && str2 == null) { return true; }
        if (str1 == null || str2 == null) { return false; }
        return 0 == string.Compare(str1, str2, true);
    }
    /// <summary>
    /// Checks case insensitive if str1 contains str2
    /// </summary>
    public static bool StringContainsCaseInsensitive(string str1, string str2)
    {
        if (str1 == null || str2 == null) { return false; }
        return str1.IndexOf(str2, StringComparison.InvariantCultureIgnoreCase) >= 0;
    }   
    /// <summary>
    /// Checks case insensitive if str1 starts with str2
    /// </summary>
    public static bool StringStartsWithCaseInsensitive(string str1, string str2)
    {
        if (str1 == null || str2 == null) { return false; }
        return str1.StartsWith(str2, StringComparison.InvariantCultureIgnoreCase);
    }    
    /// <summary>
    /// Checks case insensitive if str1 ends with str2
    /// </summary>
    public static bool StringEndsWithCaseInsensitive(string str1, string str2)
    {
        if (str1 == null || str2 == null) { return false; }
        return str1.EndsWith(str2, StringComparison.InvariantCultureIgnoreCase);
    }
    /// <summary>
    /// Checks if a string is a valid base 64 string
    /// </summary>
    public static bool IsBase64String(string str)
    {
        str = str.Trim();
        return str.Length % 4 == 0 && Regex.IsMatch(str, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
    }
 
    /// <summary>
    /// Encodes the UTF-8 this string to a base 64 string.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <returns></returns>
    public static string ToBase64String(string source)
    {
        return string.IsNullOrEmpty(source)
            ? source
            : Convert.ToBase64String(Encoding.UTF8.GetBytes(source));
    }
    /// <summary>
    /// If a character is a hex string character. Allows uppercase hex A-F.
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsHexCharacter(char c)
    {
        return (c>='0' && c<='9') || (c>='a' && c<= 'f') || (c >= 'A' && c <= 'F');
    }

    /// <summary>
    /// Checks if a string a valid hex string
    /// </summary>
    public static bool IsHexString(string str)
    {
        str = str.Trim();
        if (str.Length % 2 == 0)
        {
            // all chars must hex. 
            return str.All(IsHexCharacter);
        }
        return false;
    }

    public static string ToHexString(byte[] data, int? maxLength = null)
    {
        if (data == null || data.Length < 1)
        {
            return string.Empty;
        }
        var sb = new StringBuilder(data.Length * 2);
        for (int i = 0; i < data.Length; i++)
        {
            if (i == maxLength) break;
            sb.AppendFormat("0x{0:x2}", data[i]);
        }
        return sb.ToString();
    }
    /// <summary>
    /// Decodes the specified base 64 string to UTF-8 string.
    /// </summary>
    public static string FromBase64String(string base64Source)
    {
        return string.IsNullOrEmpty(base64Source)
            ? base64Source
            : Encoding.UTF8.GetString(Convert.FromBase64String(base64Source));
    }

    public static byte[] FromBase64UrlStringToArray(string base64Source)
    {
        if (string.IsNullOrEmpty(base64Source))return null;
        base64Source = base64Source.Replace('-', '+');  // 62nd char of encoding, see https://en.wikipedia.org/wiki/Base64#URL_applications
        base64Source = base64Source.Replace('_', '/');  // 63rd char of encoding
        switch (base64Source.Length % 4)    // Pad with trailing '='s
        {
            case 0: break; // No pad chars
            case 1: break; // Three pad chars
            case 2: base64Source += "=="; break; // Two pad chars
            case 3: base64Source += "="; break; // One pad chars
        }
        return Convert.FromBase64String(base64Source);  // Standard base64 decoder
    }
    public static string FromBase64UrlString(string base64Source)
    {
        var result = FromBase64UrlStringToArray(base64Source);
        return result == null ? null : Encoding.UTF8.GetString(result);
    }
    public static string RemoveNewLines(this string str)
    {
        str = str.Replace("\r\n", " ");
        str = str.Replace('\n', ' ');
        return str;
    }
    /// <summary>
    /// Returns <paramref name="defaultValue"/> if the <paramref name="value"/> is empty
    /// </summary>
    public static string StringOrDefault(string value, string defaultValue)
    {
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }
        return value;
    }
    /// <summary>
    /// Returns an empty string if the string is null
    /// </summary>
    public static string NullToEmptyString(string str)
    {
        return str ?? string.Empty;
    }

    public static string FormatStrings(this IEnumerable<string> list, string separator = ", ")
    {
        return string.Join(separator, list.ToArray());
    }
 
    /// <summary>
    /// Returns true if all strings are unique. Optionally case insensitive.
    /// </summary>
    public static bool IsUnique(IEnumerable<string> list, bool ignoreCase = false)
    {
        HashSet<string> hashSet = new HashSet<string>(ignoreCase ? StringComparer.InvariantCultureIgnoreCase : EqualityComparer<string>.Default);
        return list.All(hashSet.Add);
    }

    public static List<string> GetDuplicateStrings(IEnumerable<string> list, bool ignoreCase = false)
    {
        if (ignoreCase)
        {
            return list
                .GroupBy(k => k.ToLower())
                .Where(i => i.Count() > 1)
                .Select(k => k.Key)
                .ToList();
        }
        return list
            .GroupBy(k => k)
            .Where(i => i.Count() > 1)
            .Select(k => k.Key)
            .ToList();
    }

    public static IEnumerable<string> RenameDuplicateStrings(IEnumerable<string> list, bool ignoreCase = false)
    {
        // base index for the names for duplicate stuff (add name_1 or name_2)
        var dupeIdx = 1;
        var list2 = new List<string>();
        foreach (string name in list)
        {
            string nameToUse = name;
            while (list2.Any(f => (ignoreCase ? f.ToLower() : f) == (ignoreCase ? nameToUse.ToLower() : nameToUse)))
            {

                nameToUse = string.Format("{0}_{1}", name, dupeIdx++);
            }
            list2.Add(nameToUse);
            yield return nameToUse;
        }
    }
    /// <summary>
    /// Gets a string list and returns comma separated string.
    /// </summary>
    public static string JoinStringList(this IEnumerable<string> list, string separator = ",")
    {
        return string.Join(separator, list.ToArray());
    }
    /// <summary>
    /// Wrappers the specified STR in quotes.
    /// </summary>
    public static string InQuotes(string str)
    {
        return "'" + str + "'";
    }
    /// <summary>
    /// Wrappers the specified STR in quotes.
    /// </summary>
    public static string InQuotes(IEnumerable<string> strings)
    {
        return string.Join(",", strings.Select(str => "'" + str + "'"));
    }
    /// <summary>
    /// Wrappers the specified STR in brackets.
    /// </summary>
    public static string InParentheses(string str)
    {
        return "(" + str + ")";
    }
    /// <summary>
    /// Wrappers the specified STR in double quotes. sicne rot java script and .json files use double quotes by default, i tmgiht be more natural
    /// </summary>
    public static string InDoubleQuotes(string str)
    {
        return "\"" + str + "\"";
    }
    public static string InDoubleQuotes(IEnumerable<string> strings)
    {
        return string.Join(",", strings.Select(str => "\"" + str + "\""));
    }
    /// <summary>
    /// wraps in [] brackets 
    /// </summary>
    public static string InBrackets(string str)
    {
        return "[" + str + "]";
    }
    /// <summary>
    /// wrap in {} curly braces
    /// </summary>
    public static string InCurlyBraces(string str)
    {
        return "{" + str + "}";
    }
    /// <summary>
    /// wraps in ` backticks, which are needed for MySQL and BigQuery table and column names with spaces or other special characters
    /// </summary>
    public static string InBackticks(string str)
    {
        return "`" + str + "`";
    }

    /// <summary>
    /// wraps in &lt; &gt; angle brackets
    /// </summary>
    public static string InAngleBrackets(string str)
    {
        return "<" + str + ">";
    }
    /// <summary>
    /// Wraps the string in the given wrapping string only if the string contains the given string
    /// </summary>
    public static string WrapIfContains(string str, string subStr, string wrapStr)
    {
        return str.Contains(subStr) ? wrapStr + str + wrapStr : str;
    }
    /// <summary>
    /// Returns SHA256 hash of password
    /// </summary>
    public static string GetPasswordHash(string password)
    {
        return CryptoUtil.ComputeSha256Hash(password);
    }
    /// <summary>
    /// Throw if a string is empty
    /// </summary>
    public static void EnsureNonEmptyStringArgument(string value, string argumentName)
    {
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentException(nameof(value) + ": " + argumentName + ", cannot be empty");
        }
    }

    /// <summary>
    /// Lightweight check if a regex pattern string is valid.
    /// Use only for zero value validation of patterns as it only checks if the regex can be parsed successfully
    /// </summary>
    public static bool IsValidRegex(string pattern)
    {
        if (string.IsNullOrEmpty(pattern)) return false;
        try
        {
            Regex.Match(string.Empty, pattern);
        }
        catch (ArgumentException)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gets a separator that is not the given separator, ':' or '\'
    /// </summary>
    private static char GetUnusedSeparator(char separator) => separator switch
    {
        '\\' => ':',
        _ => '\\',
    };

    /// <summary>
    /// Joins the strings with the given separator. Escapes '\' and the passed separator
    /// </summary>
    public static string JoinAndEscape(char separator, params string[] chunks)
    {
        var escape = GetUnusedSeparator(separator);
        var sb = new StringBuilder();

        for (int i = 0; i < chunks.Length; i++)
        {
            var chunk = chunks[i];
            if (!string.IsNullOrEmpty(chunk))
                sb.Append(GetEscapedChunk(chunk));

            if (i != chunks.Length - 1)
                sb.Append(separator);
        }

        return sb.ToString();

        string GetEscapedChunk(string chunk) =>
            chunk
            .Replace(escape.ToString(), new string(escape, 2))
            .Replace(separator.ToString(), escape + separator.ToString());
    }

    /// <summary>
    /// Splits the string by the given separator, but ignores the escaped '\' and the passed separator
    /// </summary>
    public static IEnumerable<string> SplitAndUnescape(string source, char separator)
    {
        char escape = GetUnusedSeparator(separator);
        var current = new StringBuilder();
        bool flagged = false;

        for (int i = 0; i < source.Length; i++)
        {
            char c = source[i];

            if (flagged)
            {
                flagged = false;
                if (c == escape)
                {
                    current.Append(escape);
                    continue;
                }
                else if (c == separator)
                {
                    current.Append(separator);
                    continue;
                }
            }
            else if (c == escape && i != source.Length - 1)
            {
                flagged = true;
                continue;
            }
            else if (c == separator)
            {
                yield return current.ToString();
                current.Clear();
                continue;
            }

            current.Append(c);
        }

        if (source.Length == 0 || source.Last() != separator || current.Length > 0)
            yield return current.ToString();

    }

    public static string FromKeyValuePairs(IEnumerable<KeyValuePair<string, string>> data, char separator)
    {
        var splitted = data
            .Where(pair => pair.Key != null && pair.Value != null)
            .Select(pair => JoinAndEscape('=', pair.Key, pair.Value))
            .ToArray();

        return JoinAndEscape(separator, splitted);
    }

    public static IEnumerable<KeyValuePair<string, string>> ToKeyValuePairs(string input, char separator)
    {
        var splitted = SplitAndUnescape(input, separator);
        return splitted
            .Select(i => SplitAndUnescape(i, '=').ToArray())
            .Where(i => i.Length == 2)
            .Select(i => new KeyValuePair<string, string>(i[0], i[1]));
    }

    public static string RemoveDiacritics(this string source)
    {
        if (string.IsNullOrWhiteSpace(source))
        {
            return source;
        }

        var stringBuilder = new StringBuilder(source.Length);
        var normalizedText = source.Normalize(NormalizationForm.FormD);

        for (int i = 0; i < normalizedText.Length; i++)
        {
            char ch = normalizedText[i];
            var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(ch);

            if (unicodeCategory != UnicodeCategory.NonSpacingMark)
            {
                stringBuilder.Append(ch);
            }
        }

        return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
    }
}
