/*
 * Widens search query words with synonyms from a small fixed table. ExpandQuery lowercases each
 * word through Expand and flattens each word plus its synonyms into one sequence.
 * ExpandQueryVariants keeps one ExpandedWord per input word and does not lowercase.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Ai.ActionSearch
{
    public partial class ActionSynonymExpander
    {
        /// <summary>
        /// Entries are one-way and a single lookup, never chained: "big" yields "tall", but "tall"
        /// yields only "short".
        /// </summary>
        private readonly Dictionary<string, string[]> synonymsMap = new Dictionary<string, string[]>
        {
            ["a"] = new string[] { "an" },
            ["big"] = new string[] { "large", "tall" },
            ["large"] = new string[] { "big" },
            ["small"] = new string[] { "medium", "little", "short" },
            ["medium"] = new string[] { "small", "little", "short" },
            ["short"] = new string[] { "tall" },
            ["tall"] = new string[] { "short" },
            ["hyperlink"] = new string[] { "url" }
        };

        public IEnumerable<string> ExpandQuery(IEnumerable<string> query)
        {
            // Example: ["Big", "cat"] gives "big", "large", "tall", "cat", computed only when
            // enumerated.
            return query.SelectMany(word => Expand(word));
        }

        public struct ExpandedWord
        {
            public string Word { get; set; }
            public string[] WordAndSynonyms { get; set; }
        }

        public IEnumerable<ExpandedWord> ExpandQueryVariants(IEnumerable<string> query)
        {
            foreach (var w in query)
            {
                // The lookup uses the raw word, so "Big" finds no entry and gets no synonyms.
                if (synonymsMap.TryGetValue(w, out var syns))
                {
                    // The original word always comes first, followed by its synonyms in table
                    // order.
                    var list = new List<string>() { w };
                    list.AddRange(syns);
                    yield  return new ExpandedWord() { Word = w, WordAndSynonyms = list.ToArray() };
                }
                else
                {
                    yield return new ExpandedWord() { Word = w, WordAndSynonyms = new string[] { w } };
                }
            }
        }

        private static string norm(string s) => s.ToLowerInvariant();

        private IEnumerable<string> Expand(string s)
        {
            string normalized = norm(s);
            if(synonymsMap.TryGetValue(normalized, out var synonyms))
            {
                return new List<string>() { normalized }.Concat(synonyms);
            }
            else
            {
                return new List<string>() { normalized };
            }
            
        }

    }


}
