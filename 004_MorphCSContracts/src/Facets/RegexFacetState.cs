/*
 * Carries the regex facet's current selection mode and four row counts for display.
 */
using Morph.DataServices.Aux;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets
{
    public class RegexFacetState
    {
        private RegexSelection mode;
        private int allCount;
        private int matchedCount;
        private int notMatchedCount;
        private int notTextCount;

        /// <summary>
        /// Expects at least four counts in this order: not text, matched, not matched, all.
        /// Example: [5, 10, 3, 18] gives NotText 5, Matched 10, NotMatched 3 and All 18.
        /// </summary>
        public RegexFacetState(int[] currentCounts, RegexSelection mode)
        {
            Mode = mode;
            MatchedCount = currentCounts[1];
            NotMatchedCount = currentCounts[2];
            NotTextCount = currentCounts[0];
            AllCount = currentCounts[3];
        }

        public RegexSelection Mode { get => mode; set => mode = value; }

        //count values:
        public int AllCount { get => allCount; set => allCount = value; }
        public int MatchedCount { get => matchedCount; set => matchedCount = value; }
        public int NotMatchedCount { get => notMatchedCount; set => notMatchedCount = value; }
        public int NotTextCount { get => notTextCount; set => notTextCount = value; }
    }
}
