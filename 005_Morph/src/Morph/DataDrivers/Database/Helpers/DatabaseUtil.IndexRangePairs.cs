/*
 * Splits an inclusive index range into consecutive inclusive sub-ranges of at most chunkSize
 * elements and yields them lazily. Because this is an iterator, the argument checks below run on
 * the first MoveNext and not when the method is called.
 */
using System;
using System.Collections.Generic;

namespace Morph.DataDrivers.Database.Helpers
{
    public static partial class DatabaseUtil
    {
        public static IEnumerable<Tuple<int, int>> GetIndexRangePairs(Tuple<int, int> indexRange, int chunkSize)
        {
            if (indexRange.Item1 < 0)
                throw new ArgumentException("Index (row or column) can't be negative");
            if (indexRange.Item2 < indexRange.Item1)
                throw new ArgumentException("Index ranges : 'From' can't be greater than 'To' ");
            if (chunkSize <= 0)
                throw new ArgumentException("Chunk size can't be less than 0", nameof(chunkSize));

            int from = indexRange.Item1;
            int to = indexRange.Item2;
            int rangeElementsCount = to - from + 1;
            // Example: the range (3, 12) with chunkSize 4 has 10 elements, so ceiling(2.5) gives 3
            // chunks: (3,6), (7,10) and (11,12).
            int chunksCount = (int)Math.Ceiling((decimal)rangeElementsCount / chunkSize);

            for (int i = 0; i < chunksCount; i++)
            {
                int chunkStart = from + i * chunkSize;
                // The final chunk always ends at 'to', so a shorter last chunk never runs past the
                // range.
                int chunkEnd = i == chunksCount - 1 ? to : from + (i + 1) * chunkSize - 1;
                yield return Tuple.Create(chunkStart, chunkEnd);
            }
        }
    }
}
