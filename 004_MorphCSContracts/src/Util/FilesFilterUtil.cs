/*
 * Filters a sequence by matching a file name taken from each element against a wildcard pattern,
 * in which * stands for any run of characters and ? for exactly one. FilterFilesList builds one
 * anchored regex through CreateWildcardRegex and tests each name lazily. IsWildCard lets callers
 * tell whether a string holds such a pattern at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Morph.CSContracts.Actions;

namespace Morph.CSContracts.Util
{
    public static class FilesFilterUtil
    {
        public static bool IsWildCard(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            return path.Contains('*') || path.Contains('?');
        }

        private static Regex CreateWildcardRegex(string wildcardPattern, bool ignoreCase)
        {
            if (wildcardPattern == null)
            {
                throw new ArgumentNullException(nameof(wildcardPattern));
            }

            const string asterisk = @"\*";  // Regex-escaped *
            const string questin = @"\?";  // Regex-escaped ?
            const string asteriskRegexp = ".*";  // Regexp equivalent of *
            const string questionRegexp = ".";  // Regex equivalent of ?

            // Regex.Escape turns * and ? into \* and \?, which are then swapped for .* and . so
            // they act as wildcards. The ^ and $ force a match of the whole name, so "*.cs"
            // becomes ^.*\.cs$ and accepts "a.cs" but not "a.csx".
            string pattern = "^" + Regex.Escape(wildcardPattern).Replace(asterisk, asteriskRegexp).Replace(questin, questionRegexp) + "$";
            return new Regex(pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        public static IEnumerable<T> FilterFilesList<T>(
            IEnumerable<T> list,
            Func<T, string> fileNameSelector,
            InputFileSearchMode inputFileSearchMode,
            string searchString, bool ignoreCase)
        {
            // Because the method uses yield return, these argument checks run only when the caller
            // first enumerates the result, not at the call itself.
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            if (fileNameSelector == null)
            {
                throw new ArgumentNullException(nameof(fileNameSelector));
            }

            if (searchString == null)
            {
                throw new ArgumentNullException(nameof(searchString));
            }

            if (inputFileSearchMode == InputFileSearchMode.WildCard)
            {
                Regex regex = CreateWildcardRegex(searchString, ignoreCase);

                foreach (var item in list)
                {
                    string fName = fileNameSelector(item);
                    if (regex.IsMatch(fName))
                    {
                        yield return item;
                    }
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }
    }
}
