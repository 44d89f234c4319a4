/*
 * Splits an inclusive row range into consecutive inclusive batches of at most linesPerOneBatch
 * rows, one tuple per batch; every batch but the last is full, and the last ends exactly at the
 * range end. Because it is an iterator, the argument checks run only when enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Morph.DataDrivers.Database.Helpers
{
    public static partial class DatabaseUtil
    {
        private static IEnumerable<Tuple<int, int>> iterateJobs(Tuple<int, int> exportedRowRange, int linesPerOneBatch)
        {
            if (exportedRowRange.Item1 < 0)
            {
                throw new ArgumentException($"{nameof(exportedRowRange.Item1)} must be a natural number");
            }

            // Equal bounds are allowed, giving one single-row batch.
            if (exportedRowRange.Item2 < exportedRowRange.Item1)
            {
                throw new ArgumentException($"{nameof(exportedRowRange.Item2)} must be greater than or equal to {nameof(exportedRowRange.Item1)}");
            }

            if (linesPerOneBatch <= 0)
            {
                throw new ArgumentException($"Lines per batch must be greater than 0", nameof(linesPerOneBatch));
            }

            int firstIndex = exportedRowRange.Item1;
            int endIndex = exportedRowRange.Item2;

            int count = endIndex - firstIndex + 1;

            // Ceiling over decimal counts a partial last batch: range (0, 24) with batch 10 gives
            // 25 rows and 3 jobs, yielding (0,9), (10,19), (20,24).
            int jobCount = (int)Math.Ceiling((decimal)count / (decimal)linesPerOneBatch);

            for (var jobIndex = 0; jobIndex < jobCount; jobIndex++)
            {
                int firstIndexOfBatch = firstIndex + jobIndex * linesPerOneBatch;

                int endIndexOfBatch;

                if (jobIndex == jobCount - 1)
                {
                    //the last job
                    endIndexOfBatch = endIndex;
                }
                else
                {
                    endIndexOfBatch = firstIndex + (jobIndex + 1) * linesPerOneBatch - 1;
                }

                yield return Tuple.Create(firstIndexOfBatch, endIndexOfBatch);
            }
        }
    }
}
