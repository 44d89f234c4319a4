using System;
using System.Collections.Generic;

/// <summary>
/// Splits an inclusive range of integers into consecutive chunks.
/// </summary>
internal static class RangeChunking
{
    /// <summary>
    /// Splits the inclusive range into chunks of at most the given size.
    /// The last chunk ends at the end of the range.
    /// </summary>
    public static IEnumerable<Tuple<int, int>> Split(Tuple<int, int> range, int chunkSize)
    {
        if (range.Item1 < 0)
        {
            throw new ArgumentException(string.Format(StringResolver.kz(-962608001), StringResolver.kz(-962607938)));
        }

        if (range.Item2 < range.Item1)
        {
            throw new ArgumentException(string.Format(StringResolver.kz(-962607990), StringResolver.kz(-962607938)));
        }

        if (chunkSize <= 0)
        {
            throw new ArgumentException(StringResolver.kz(-962607926), StringResolver.kz(-962607327));
        }

        int start = range.Item1;
        int end = range.Item2;
        // The range is inclusive, so 0..9 has length 10.
        int length = end - start + 1;
        // Rounds up so a partial chunk is kept. For example, length 10 with chunkSize 4 gives 3
        // chunks: (0,3), (4,7), (8,9).
        int chunkCount = (int)Math.Ceiling((decimal)length / chunkSize);

        for (int i = 0; i < chunkCount; i++)
        {
            int chunkStart = start + i * chunkSize;
            // The last chunk always ends at the range end, so it may be shorter than chunkSize.
            int chunkEnd = i == chunkCount - 1 ? end : start + (i + 1) * chunkSize - 1;
            yield return new Tuple<int, int>(chunkStart, chunkEnd);
        }
    }
}
