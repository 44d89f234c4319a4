/*
 * Splits an inclusive integer range into consecutive inclusive chunks of at most stride values,
 * lazily, with the final chunk cut off at the upper bound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using InclusiveRange = System.Tuple<int, int>;

namespace Morph.DataDrivers.Database.Helpers
{
    public static partial class DatabaseUtil
    {
        private static IEnumerable<InclusiveRange> Range(InclusiveRange minMax, int stride)
        {
            // Arguments are validated only when enumeration starts, since this is an iterator.
            if (minMax.Item1 < 0)
            {
                throw new ArgumentException($"min chunk limit ({minMax.Item1}) cannot be negative");
            }
            if (minMax.Item2 < minMax.Item1)
            {
                throw new ArgumentException($"max chunk limit ({minMax.Item2}) cannot be greater than min chunk limit ({minMax.Item1})");
            }
            if (stride <= 0)
            {
                throw new ArgumentException($"chunk size must be non-negative (it was {stride})", nameof(stride));
            }
            var start = minMax.Item1;
            var last = minMax.Item2;
            var length = last - start + 1;
            // Decimal division keeps the fraction so that Ceiling rounds up. For (0, 9) with
            // stride 4, the length of 10 gives 3 chunks: (0,3), (4,7) and (8,9).
            var chunks = (int)Math.Ceiling((decimal)length / stride);
            for (int i = 0; i < chunks; i++)
            {
                var min = start + i * stride;
                var max = i == chunks - 1 ? last : start + (i + 1) * stride - 1;
                var chunk = new InclusiveRange(min, max);
                yield return chunk;
            }
        }
    }
}
