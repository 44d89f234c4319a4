/*
 * Fold steps for aggregating cells: each takes the running result and one cell and returns the
 * next, where null means nothing has been counted or no number seen yet.
 */
using Morph.FSContracts;

namespace Morph.DataServices
{
    public static class AggregateFunctions
    {
        public static int? Count(int? acc, Cell cell)
        {
            // Empty and blank cells leave the count unchanged, and any other cell adds one, so a
            // null accumulator becomes 1.
            if (cell.IsEmpty || cell.IsBlank)
                return acc;
            return acc.HasValue ? acc.Value + 1 : 1;
        }

        public static decimal? Min(decimal? acc, Cell cell)
        {
            // Non-number cells leave the accumulator unchanged; for cells 3, text, 1, Min goes
            // null, 3, 3, 1.
            if (cell.IsNumber)
            {
                decimal num = ((Cell.Number)cell).Item;
                if (acc.HasValue)
                    return acc.Value < num ? acc.Value : num;
                return num;
            }
            return acc;
        }

        public static decimal? Max(decimal? acc, Cell cell)
        {
            if (cell.IsNumber)
            {
                decimal num = ((Cell.Number)cell).Item;
                if (acc.HasValue)
                    return acc.Value < num ? num : acc.Value;
                return num;
            }
            return acc;
        }
    }
}
