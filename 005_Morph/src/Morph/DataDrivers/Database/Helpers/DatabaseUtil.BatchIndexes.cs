/*
 * Splits an inclusive integer range into consecutive inclusive sub-ranges of at most batchSize
 * items, yielded lazily in ascending order, with the last batch taking any remainder.
 */
using System;
using System.Collections.Generic;
using Morph.FSContracts;

namespace Morph.DataDrivers.Database.Helpers
{
    public static partial class DatabaseUtil
    {
        /// <summary>
        /// Because this is an iterator, the argument checks below run on the first MoveNext, not
        /// when the method is called.
        /// </summary>
        public static IEnumerable<Tuple<int, int>> getbatchIndexes(Tuple<int, int> bounds, int batchSize)
        {
            // Better safe than sorry.
            if (bounds.Item1 < 0)
            {
                throw new ArgumentException("lowerBound must be non-negative.");
            }

            if (bounds.Item2 < bounds.Item1)
            {
                throw new ArgumentException("upperBound must not be less than lowerBound.");
            }

            if (batchSize <= 0)
            {
                throw new ArgumentException("batchSize must be a positive number.", "batch_size");
            }

            var lowerBound = bounds.Item1;
            var upperBound = bounds.Item2;

            // Calculating the number of records in [lowerBound; upperBound].
            var recordsCount = upperBound - lowerBound + 1;
            // Calculating the number of batches.
            var batchesCount = (int)Math.Ceiling((decimal)recordsCount / (decimal)batchSize);

            for (int i = 0; i < batchesCount; i++)
            {
                var batchLowerBound = lowerBound + i * batchSize;
                // The last batch is clamped to upperBound: bounds (0, 9) with batchSize 4 give
                // ceil(10/4) = 3 batches, (0,3), (4,7) and (8,9).
                var batchUpperBound = (i == batchesCount - 1) ? upperBound : lowerBound + i * batchSize + batchSize - 1;
                yield return new Tuple<int, int>(batchLowerBound, batchUpperBound);
            }
        }
    }
}
