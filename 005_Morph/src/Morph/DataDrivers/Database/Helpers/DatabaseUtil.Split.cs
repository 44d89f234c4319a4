/*
 * Splits an inclusive row range into consecutive inclusive sub-ranges of at most groupSize rows,
 * yielding them lazily after checking the inputs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Database.Helpers
{
    /// <summary>
    /// Generic static utility functions for databases
    /// </summary>
    public static partial class DatabaseUtil
    {
        /// <summary>
        /// Group row numbers
        /// </summary>
        /// <param name="range">range start end</param>
        /// <param name="groupSize">number of rows per group</param>
        public static IEnumerable<Tuple<int, int>> split(Tuple<int, int> range, int groupSize)
        {
            // Because this is an iterator method, these checks run only when the result is first
            // enumerated, not when split is called.
            if (range.Item1 < 0)
            {
                throw new ArgumentException("行数不能为负数");
            }
            if (range.Item2 < range.Item1)
            {
                throw new ArgumentException("截止行数需要等于或者大于起始行数");
            }
            if (groupSize <= 0)
            {
                throw new ArgumentException("必须单组至少一行", "groupSize");
            }
            var rowStart = range.Item1;
            var rowEnd = range.Item2;
            var rows = rowEnd - rowStart + 1;
            // Rounds up so that a partial final group still counts; for example, range (0, 9) with
            // groupSize 4 gives 10 rows and 3 groups.
            var groups = (int)Math.Ceiling((decimal)rows / groupSize);
            for (int i = 0; i < groups; i++)
            {
                var revised_range_start = rowStart + (i * groupSize);
                // The last group ends at rowEnd instead of a full group boundary, so (0, 9) with
                // size 4 yields (0,3), (4,7) and (8,9).
                var revised_range_end = (i == groups - 1) ? rowEnd : (rowStart + ((i + 1) * groupSize)) - 1;
                yield return new Tuple<int, int>(revised_range_start, revised_range_end);
            }
        }
    }
}
