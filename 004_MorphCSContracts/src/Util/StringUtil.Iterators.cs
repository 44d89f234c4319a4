using System.Collections.Generic;
using System.Text; 

namespace Morph.CSContracts.Util
{
    public static partial class StringUtil
    {
        /// <summary>
        /// Split a query string parameter value when parsing it to include the delimiter as an escape character like comma '\,'. Or escape for using one of the delimiters in string values to be passed
        /// </summary>
        public static IEnumerable<char> CharEscapeValuesIterator(string input, char escapeDelimiter)
        {
            if (string.IsNullOrEmpty(input)) yield break;

            var values = input.ToCharArray();
            foreach (var v in values)
            {
                // Escapes the backslash itself as well as the delimiter. This lets
                // splitEscapeIterator round-trip values that already contain a backslash.
                if (v.Equals(escapeDelimiter) || v.Equals('\\')) yield return '\\';

                yield return v;
            }
        }

        /// <summary>
        /// dynamically sanitizes an input string for Javascript object key names
        /// </summary>
        /// <param name="headerSeed"></param>
        /// <param name="ignoreCaseFlag"></param>
        /// <returns></returns>
        public static IEnumerable<string> sanitizeKeysIterator(IEnumerable<string> headerSeed, bool ignoreCaseFlag)
        {
            if (headerSeed == null) yield break;
            var fieldNameIndexer = new Dictionary<string, int>();
            foreach (var fieldName in headerSeed)
            {
                // When case is ignored, keys are lowercased before the duplicate check, so "Id"
                // and "id" collide.
                string key = ignoreCaseFlag ? fieldName?.ToLower() : fieldName;

                // Null names pass through unchanged and are not counted.
                if (key == null) { yield return null; continue; }
                // Appends a counter until the key is unused. A generated key can itself clash with
                // a real header. For example, "a", "a_2", "a" gives "a", "a_2", "a_2_2".
                while (fieldNameIndexer.TryGetValue(key, out int i))
                {
                    fieldNameIndexer[key] = ++i;
                    key = string.Format("{0}_{1}", key, i);
                }

                fieldNameIndexer[key] = 1;
                yield return key;
            }
        }

        /// <summary>
        /// Splits a query string parameter value when parsing it to include the delimiter as an escape character like comma '\,'
        /// </summary>
        public static IEnumerable<string> splitEscapeIterator(string input, char splitChar)
        {
            if (string.IsNullOrEmpty(input)) yield break;

            var characters = input.ToCharArray();

            var result = new StringBuilder();

            var escaped = false;

            foreach (var c in characters) {

                // A backslash that is not already escaped is dropped and makes the next character
                // literal. A lone trailing backslash is discarded.
                if (c == '\\' && !escaped)
                {
                    escaped = true;
                }
                else
                {
                    if (escaped == false && c == splitChar) {

                        // Consecutive split characters yield empty strings, but an empty last
                        // segment is not yielded. For example, "a,,b," gives "a", "", "b".
                        yield return result.ToString();
                        result.Clear();
                    }
                    else {

                        result.Append(c);
                        escaped = false;
                    }
                }
            }

            if (result.Length > 0) yield return result.ToString();
        }
    }
}
