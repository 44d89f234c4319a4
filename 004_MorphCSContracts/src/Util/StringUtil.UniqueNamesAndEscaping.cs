/*
 * Helpers for name lists and escaped, delimited strings. Repeated names are made distinct, strings
 * are split on unescaped delimiters, and backslash escapes are added that the splitter removes
 * again.
 */
using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Morph.CSContracts.Util
{
    public static partial class StringUtil
    {
        /// <summary>
        /// Lazily emits each name, passing a repeat through the bs.vg format with its repeat count
        /// and retrying while that result was already emitted. For a, a, a, the second a uses count
        /// 2 and the third uses 3. Nulls pass through unrecorded, and caseIndependent lowercases
        /// emitted names with current-culture rules.
        /// </summary>
        public static IEnumerable<string> NameEnumeration(IEnumerable<string> source, bool caseIndependent)
        {
            Dictionary<string, int> aDict = new Dictionary<string, int>();
            using (IEnumerator<string> enumerator = source.GetEnumerator())
            {
                string current;
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                    current = !caseIndependent ? current : ((current != null) ? current.ToLower() : null);
                    if (current == null)
                    {
                        yield return null;
                    }
                    else
                    {
                        int num;
                        while (aDict.TryGetValue(current, out num))
                        {
                            num++;
                            aDict[current] = num;
                            current = string.Format(bs.vg(-496074717), current, num);
                        }
                        // Records the emitted name so a later input equal to it counts as a
                        // repeat.
                        aDict[current] = 1;
                        yield return current;
                    }
                }
            }
        }
        /// <summary>
        /// A backslash makes the next character literal and is itself dropped, and empty pieces are
        /// skipped. For a\,b,,c with ',', this yields a,b and c. Null or empty input yields
        /// nothing, and a trailing lone backslash is dropped.
        /// </summary>
        public static IEnumerable<string> SplitAndRemoveEmptyEntries(string str, char delimiter)
        {
            if (!string.IsNullOrEmpty(str))
            {
                StringBuilder builder = new StringBuilder();
                bool flag = false;
                string str2 = str;
                for (int i = 0; i < str2.Length; i++)
                {
                    char ch = str2[i];
                    if ((ch == '\\') && !flag)
                    {
                        flag = true;
                        continue;
                    }
                    if (!flag && (ch == delimiter))
                    {
                        if (builder.Length > 0)
                        {
                            yield return builder.ToString();
                        }
                        builder.Clear();
                        continue;
                    }
                    builder.Append(ch);
                    flag = false;
                }
                if (builder.Length > 0)
                {
                    yield return builder.ToString();
                }
            }
        }
        /// <summary>
        /// Prefixes each backslash and each escapedChar with a backslash. Splitting the result on
        /// that character restores non-empty text as one piece, e.g. a,b becomes a\,b.
        /// </summary>
        public static IEnumerable<char> EscapedMatchernChars(string content, char escapedChar)
        {
            foreach (char ch in content)
            {
                if ((ch == '\\') || (ch == escapedChar))
                {
                    yield return '\\';
                }
                yield return ch;
            }
        }
    }
}
