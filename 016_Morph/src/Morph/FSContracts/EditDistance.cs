using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;

namespace Morph.FSContracts
{
    /// <summary>
    /// Provides a method to calculate the edit distance between two strings of characters.
    /// </summary>
    public static class EditDistance
    {
        /// <summary>
        /// The actual Levenshtein String Distance function.
        /// </summary>
        /// <param name="source">The source is the string that will be compared to the target.</param>
        /// <param name="target">The target is the string to be compared to the source.</param>
        /// <param name="cut">The cut represents the maximum of distinguishing difference between the source and target.</param>
        /// <returns>
        /// This function returns the distance between the source and the target. If the String distance is independent of the compare 
        /// direction, then the distance is returned as an absolute value regardless of direction of diversion.
        /// The maximum span of the distance is limited to the cut, i.e. to above said number of edit steps to transform the source 
        /// into the target.
        /// The function is optimized to return as soon the in-between search results allow a value determination. 
        /// Therewith, a promisingly poor candidate as a match stops the algorithm as soon as a certain ill-conditioning occurred expected
        /// to even worsen, which decides to break the algorithm without using up unnecessary CPU time.
        /// </returns>
        static int LevenshteinDistance(string source, string target, int cut)
        {
            var n = target.Length + 1;
            if (n < 0)
            {
                var str = string.Format("{0} The row length is {1}, but it must not be negative.", LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, n);
                throw new ArgumentException(str, "sizeV"); // the invalid argument member is the number of rows
            }

            var v0 = ArrayModule.ZeroCreate<int>(n);

            for (int i = 0; i < v0.Length; i = i + 1)
            {
                v0[i] = i;
            }

            var v2 = ArrayModule.ZeroCreate<int>(n);
            var v1 = ArrayModule.ZeroCreate<int>(n);
            var minDistance = int.MaxValue;

            // minDistance is the smallest cell seen in any row so far, and it never grows. Once it
            // exceeds cut after the first row, the remaining rows are skipped.
            for (int i = 1; i <= source.Length && (minDistance <= cut || i == 1); i = i + 1)
            {
                v1[0] = i;
                for (int e = 1; e <= target.Length; e = e + 1)
                {
                    var subst_cost = source[i - 1] == target[e - 1] ? 0 : 1;
                    int v3;
                    // These are the costs of deletion, insertion and substitution from the
                    // previous row (v0) and the current one (v1).
                    var v1_d_value = v0[e] + 1;
                    var vl_dd_value = v1[e - 1] + 1;
                    var vl_value = v0[e - 1] + subst_cost;
                    v3 = vl_dd_value < v1_d_value ? vl_dd_value : v1_d_value;
                    v1[e] = vl_value < v3 ? vl_value : v3;

                    // Adjacent swap: two neighbouring letters appear in reverse order, so the cell
                    // can be reached from two rows back (v2). For "ab" against "ba" this gives 1.
                    if (i > 1 && e > 1 && source[i - 1] == target[e - 2] && source[i - 2] == target[e - 1])
                    {
                        v3 = v2[e - 2] + subst_cost;
                        v1[e] = v1[e] < v3 ? v1[e] : v3;
                    }

                    if (v1[e] < minDistance)
                    {
                        minDistance = v1[e];
                    }
                }

                // Rotates the three row buffers: v2 receives row i-1, v0 receives row i, and the
                // old v2 is reused as the next row.
                var temp = v2;

                v2 = v0;
                v0 = v1;
                v1 = temp;
            }

            // After the final rotation, v0 holds the last computed row.
            var r = v0[target.Length];

            // The result never exceeds cut. For example, "abc" against "xyz" with cut 2 returns 2.
            return r <= cut ? r : cut;
        }

        /// <summary>
        /// Damerau-Levenshtein distance.
        /// </summary>
        public static int DamerauLevenshtein(string source, string target, int threshold)
        {
            // Two equal strings, including two nulls, are at distance 0.
            if (string.Equals(source, target))
                return 0;

            // A null target cannot reach here together with a null source, because that pair
            // returned above.
            if (string.IsNullOrEmpty(source))
                return Math.Min(target == null ? 0 : target.Length, threshold);

            if (string.IsNullOrEmpty(target))
                return Math.Min(source.Length, threshold);

            var distanceDifference = Math.Abs(source.Length - target.Length);

            // The length difference is a lower bound on the distance, so when it is already above
            // the threshold the threshold is returned at once.
            if (distanceDifference > threshold)
                return threshold;

            // The longer string always drives the rows and the shorter one the columns.
            if (source.Length > target.Length)
                return LevenshteinDistance(source, target, threshold);

            return LevenshteinDistance(target, source, threshold);
        }
    }
}
