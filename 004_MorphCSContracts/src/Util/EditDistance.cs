/*
 * Computes string edit distances by dynamic programming over reused rows of the cost table, so
 * memory grows with one string's length only. Levenshtein counts insertions, deletions and
 * substitutions. DamerauLevenshtein also counts swaps of adjacent characters and caps its answer
 * at threshold.
 */
using System.Diagnostics.CodeAnalysis;

namespace Morph.CSContracts.Util
{
    public static class EditDistance
    {
        /// <summary>
        /// Levenshtein algorithm implementation 
        /// </summary>
        /// <param name="s1">first string</param>
        /// <param name="s2">second string</param>
        /// <returns>Levenshtein distance</returns>
        public static int Levenshtein(string s1, string s2)
        {
            if (s1 == s2)
                return 0;
            if (string.IsNullOrEmpty(s1))
                return s2.Length;
            if (string.IsNullOrEmpty(s2))
                return s1.Length;

            int cost;

            // d is the previous row and dNew the row being filled. d starts as 0, 1, 2, …, the
            // distance from an empty s1 prefix to each s2 prefix.
            var d = new int[s2.Length + 1];
            var dNew = new int[s2.Length + 1];

            for (int i = 0; i < d.Length; i++)
                d[i] = i;

            for (int i = 0; i < s1.Length; i++)
            {
                dNew[0] = i + 1;

                // The variable cost is the column index into s2. Each cell takes the cheapest of
                // the left cell + 1, the cell above + 1, and the diagonal + m. Example: 'ab' vs
                // 'b' gives rows [0,1], [1,1], [2,1], so the result is 1.
                for (cost = 0; cost < s2.Length; cost++)
                {
                    int m = 1;
                    if (s1[i] == s2[cost])
                        m = 0;

                    dNew[cost + 1] = System.Math.Min(dNew[cost] + 1,
                                      System.Math.Min(d[cost + 1] + 1,
                                      d[cost] + m));
                }

                // After the swap, d always holds the newest row.
                int[] tmp = d;
                d = dNew;
                dNew = tmp;
            }

            return d[s2.Length];
        }

        /// <summary>
        /// Damerau edit distance algorithm
        /// It includes the measure for transposition between letters.
        /// It require a threshold to speed up its computation (it will be exact till its value &lt; threshold)
        /// </summary>
        [SuppressMessage("ReSharper", "LoopCanBeConvertedToQuery")]
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public static int DamerauLevenshtein(string source, string target, int threshold)
        {
            if (source == target)
                return 0;
            // A null target counts as length 0, and the answer is still capped at threshold.
            if (string.IsNullOrEmpty(source))
                return System.Math.Min(target == null ? 0 : target.Length, threshold);
            if (string.IsNullOrEmpty(target))
                return System.Math.Min(source.Length, threshold);

            var srcLength = source.Length;
            var tgtLength = target.Length;

            // The distance is at least the length gap, so a gap above threshold returns the cap at
            // once.
            if (System.Math.Abs(srcLength - tgtLength) > threshold)
                return threshold;

            // Putting the shorter string in source sizes each row by the shorter length.
            if (srcLength > tgtLength)
            {
                HelperUtil.Swap(ref target, ref source);
                HelperUtil.Swap(ref srcLength, ref tgtLength);
            }

            int length = srcLength;
            var dCurrent = new int[length + 1];
            var dMinus1 = new int[length + 1];
            // Three rows are kept because a transposition reads from two rows back.
            var dMinus2 = new int[length + 1];

            for (int i = 0; i <= length; i++)
                dCurrent[i] = i;

            int tgtIndex = 0;
            int srcIndex = 0;
            int srcIndexMinus1 = -1;

            for (int i = 1; i <= tgtLength; i++)
            {
                int[] dSwap = dMinus2;
                dMinus2 = dMinus1;
                dMinus1 = dCurrent;
                dCurrent = dSwap;

                var minimum = int.MaxValue;
                dCurrent[0] = i;

                srcIndex = 0;
                srcIndexMinus1 = -1;

                // Here srcIndex is j - 1, srcIndexMinus1 is j - 2, and tgtIndex is i - 1. Example:
                // for 'ab' vs 'ba', the last cell's plain value is 2. The transposition check
                // matches and takes dMinus2[0] + 1, which gives 1.
                for (int j = 1; j <= length; j++)
                {
                    var cost = source[srcIndex] == target[tgtIndex] ? 0 : 1;

                    var v0 = dCurrent[srcIndex] + 1;
                    var v1 = dMinus1[j] + 1;
                    var v2 = dMinus1[srcIndex] + cost;
                    int currentCell = v0 > v1 ? (v1 > v2 ? v2 : v1) : (v0 > v2 ? v2 : v0);
                    // transposition
                    if (j > 1 && i > 1 && source[srcIndexMinus1] == target[tgtIndex] && source[srcIndex] == target[i - 2])
                        currentCell = System.Math.Min(currentCell, dMinus2[srcIndexMinus1] + cost);

                    dCurrent[j] = currentCell;
                    if (currentCell < minimum)
                        minimum = currentCell;

                    srcIndex += 1;
                    srcIndexMinus1 += 1;
                }

                tgtIndex += 1;

                // Once every cell in this row exceeds threshold, the cap is returned without
                // scanning the rest of target.
                if (minimum > threshold) 
                    return threshold;
            }

            int result = dCurrent[length];
            // Caps the final cell, so the result never exceeds threshold.
            return result <= threshold ? result : threshold;
        }
    }
}
