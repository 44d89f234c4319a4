using System;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions.Library.Evaluation.Functions
{
    public static partial class FunctionsNumber
    {
        /// <summary>A number from 0 up to, not including, 1, from the shared RandomSource.</summary>
        public static Cell funRandom() => Cell.NewNumber(Convert.ToDecimal(RandomSource.NextDouble()));

        /// <summary>A whole number from low to high, both included; the bounds must be integers, low not above high.</summary>
        public static Cell funRandBetween(Cell low, Cell high)
        {
            if (low.IsNumber && high.IsNumber)
            {
                var from = Shared.ToOptionalInt(((Cell.Number)low).Item);
                var to = Shared.ToOptionalInt(((Cell.Number)high).Item);
                if (from != null && to != null && from.Value <= to.Value)
                    return Cell.NewNumber(Convert.ToDecimal(RandomSource.NextInt64(from.Value, (long)to.Value + 1)));
            }
            return Cell.NewError("RandBetween takes two integers, the first not greater than the second.");
        }
    }
}
