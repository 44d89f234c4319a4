/*
 * Normalizes text into search tokens and builds a weighted, size-limited lookup string.
 * BuildSearchTokens splits a query on spaces only, stems each piece and drops empty and duplicate
 * tokens. BuildSearchLookup splits each weighted source on the wider separator set and sums the
 * weights of each stemmed token. It then joins tokens from the highest total weight down, with
 * single spaces, until the next token would exceed the limit. Both paths share Stem, so query
 * tokens and stored lookup tokens are normalized the same way.
 */
using Morph.CSContracts.Util;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services
{
    public abstract class LookupStringComposerBase
    {
        /// <summary>
        /// Tokenize splits on these characters, and Stem trims them from token ends.
        /// </summary>
        private static readonly char[] Separators = { ' ', '+', '\t', '\n', '\r', ';' };

        public static string[] BuildSearchTokens(Microsoft.FSharp.Core.FSharpOption<string> searchString)
        {
            if (OptionExt.IsNone(searchString))
            {
                return new string[0];
            }

            return BuildSearchTokens(searchString.Value);
        }

        public static string[] BuildSearchTokens(string searchString)
        {
            if (string.IsNullOrWhiteSpace(searchString))
            {
                return new string[0];
            }

            // Only spaces split here. For example "Café; cafe" gives "café;" and "cafe", both of
            // which stem to "cafe", and Distinct leaves one token.
            var result = searchString
                .Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(Stem)
                .Where(t => !string.IsNullOrEmpty(t))
                .Distinct()
                .ToArray(); ;

            return result;
        }

        private static void AddSearchToken(IDictionary<string, int> tokens, IEnumerable<string> items, int weight)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                var token = Stem(item);

                if (string.IsNullOrEmpty(token))
                {
                    continue;
                }

                // Weights add up across sources: "data" found in a weight-3 source and a weight-1
                // source totals 4.
                if (tokens.TryGetValue(token, out var tokennWeight))
                {
                    tokens[token] = tokennWeight + weight;
                }
                else
                {
                    tokens[token] = weight;
                }
            }
        }

        /// <summary>
        /// A null source list returns null rather than an empty string.
        /// </summary>
        protected static string BuildSearchLookup(IEnumerable<(string, int)> sources, int maxLookupSizeBytes)
        {
            if (sources == null)
            {
                return null;
            }

            var tokens = new Dictionary<string, int>();

            foreach (var (source, weight) in sources)
            {
                AddSearchToken(tokens, Tokenize(source), weight);
            }

            var result = new StringBuilder(maxLookupSizeBytes);

            foreach (var token in tokens.OrderByDescending(t => t.Value))
            {
                // The limit is checked against the builder's character length. The loop stops at
                // the first token that does not fit, so later and shorter tokens are not tried.
                if ((result.Length + token.Key.Length) > maxLookupSizeBytes)
                {
                    break;
                }

                if (result.Length != 0)
                {
                    result.Append(' ');
                }

                result.Append(token.Key);
            }

            return result.ToString();
        }

        private static string Stem(string source)
        {
            if (!string.IsNullOrWhiteSpace(source))
            {
                // Removing diacritics and lowercasing make "Café" and "CAFE" match as "cafe".
                return StringUtil
                    .RemoveDiacritics(source)
                    .ToLowerInvariant()
                    .Trim(Separators);
            }

            return string.Empty;
        }
        private static IEnumerable<string> Tokenize(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                yield break;
            }

            foreach (var token in text.Split(Separators, System.StringSplitOptions.RemoveEmptyEntries))
            {
                yield return Stem(token);
            }
        }
    }
}
