using System;
using System.Collections.Generic;

namespace Morph.DataDrivers.Database
{
    /// <summary>
    /// Helpers for splitting work on numeric ranges.
    /// </summary>
    public static partial class DatabaseUtil
    {
        /// <summary>
        /// Divides a range of natural numbers into consecutive buckets of given length
        /// </summary>
        /// <param name="range">Pair of natural numbers representing a numeric range of form [a;b]; requirement: a >= 0, 0 <= a <= b</param>
        /// <param name="maxBucketSize">Maximum length of a bucket, assigned to it every time except possibly the last one</param>
        /// <returns>List of consecutive range buckets</returns>
        public static IEnumerable<Tuple<int, int>> SplitRangeIntoBuckets(Tuple<int, int> range, int maxBucketSize)
        {
            if (range.Item1 < 0)
                throw new ArgumentException("Lower bound of range can't be less than zero");

            if (range.Item2 < range.Item1)
                throw new ArgumentException("Invalid range");

            if (maxBucketSize <= 0)
                throw new ArgumentException("Max bucket size must be positive integer value", "maxBucketSize");

            int rangeStart = range.Item1;
            int rangeEnd = range.Item2;
            // Both bounds are inclusive, so [3;7] is 5 long; an end of int.MaxValue with start 0
            // overflows here.
            int rangeLength = rangeEnd - rangeStart + 1;
            // Rounds up so a short final bucket is kept; for example length 10 with size 4 gives 3
            // buckets.
            int bucketsNumber = (int) Math.Ceiling((decimal) rangeLength / maxBucketSize);

            for (int currBucketIndex = 0; currBucketIndex < bucketsNumber; currBucketIndex++)
            {
                int currBucketStart = rangeStart + currBucketIndex * maxBucketSize;
                // The last bucket ends at the range end, so it may be shorter; [0;9] with size 4
                // gives [0;3], [4;7], [8;9].
                int currBucketEnd = (currBucketIndex == bucketsNumber - 1)
                                    ? rangeEnd
                                    : rangeStart + (currBucketIndex + 1) * maxBucketSize - 1;

                yield return new Tuple<int, int>(currBucketStart, currBucketEnd);
            }
        }
    }
}
