using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.Engine.Statistic
{
    public static partial class StatisticFunctions
    {
        internal static Random randomGenerator => StatisticFunctionsStartup.SharedRandom;

        /// <summary>
        /// Returns the <paramref name="n"/>-th smallest value of <paramref name="column"/> among the rows
        /// in <paramref name="selectionVector"/>, using the quickselect algorithm with the given pivot selector.
        /// </summary>
        /// <param name="pivotSelector">Function that picks a pivot cell from the selected rows of a column.</param>
        /// <param name="token">Cancellation token.</param>
        /// <param name="n">Zero-based rank of the value to return.</param>
        /// <param name="selectionVector">List of row positions to consider.</param>
        /// <param name="column">Column.</param>
        /// <returns>Cell at rank <paramref name="n"/>.</returns>
        internal static Cell quickSelectWith(
          FSharpFunc<List<int>, FSharpFunc<ColumnBase, Cell>> pivotSelector,
          CancellationToken token,
          int n,
          List<int> selectionVector,
          ColumnBase column)
        {
          // Precondition: selectionVector is non-empty and 0 <= n < Count. Each pass narrows to
          // one partition and rebases n into it. The caller's list is only read, because the
          // partitions are new lists. median relies on this when it selects twice from the same
          // list.
          while (selectionVector.Count != 1)
          {
            // The pivot comes from the current list, so the equal group is never empty. Each pass
            // therefore shrinks the list, even when the values contain many duplicates.
            Cell pivot = FSharpFunc<List<int>, ColumnBase>.InvokeFast(pivotSelector, selectionVector, column);

            #region Partitioning

            var low = new List<int>();
            var equal = new List<int>();
            var high = new List<int>();

            for (int i = 0; i < selectionVector.Count; i++)
            {
              // Cancellation is checked per row, so a long partition pass can be interrupted.
              token.ThrowIfCancellationRequested();

              int position = selectionVector[i];

              Cell value = column.GetItem(position);
              // Equality uses F# generic structural equality, and ordering uses generic less-than.
              // Cells must support both.
              if (value.Equals(pivot, LanguagePrimitives.GenericEqualityComparer))
              {
                equal.Add(position);
              }
              else if (LanguagePrimitives.HashCompare.GenericLessThanIntrinsic(value, pivot))
              {
                low.Add(position);
              }
              else
              {
                high.Add(position);
              }
            }

            #endregion

            // Example: low=3, equal=2, high=4. n=2 stays in low, n=3 or n=4 returns the pivot, and
            // n=7 moves to high with n=7-3-2=2.
            if (n < low.Count)
            {
              selectionVector = low;
            }
            else if (n < low.Count + equal.Count)
            {
              // Every position in equal holds the pivot's value, so no further partitioning is
              // needed.
              return pivot;
            }
            else
            {
              selectionVector = high;
              n = n - low.Count - equal.Count;
            }
          }

          // Once a single position is left, n is 0 and that cell is the answer.
          return column.GetItem(selectionVector[0]);
        }

        public static Cell quickSelect(CancellationToken token, int n, List<int> selectionVector, ColumnBase column)
        {
          // Select pivot randomly
          return StatisticFunctions.quickSelectWith(StatisticFunctions.RandomPivot.Instance, token, n, selectionVector, column);
        }

        /// <summary>
        /// Returns the median using the quickselect algorithm.
        /// The median is defined as the middle value if there is an odd number of observations
        /// and the average of the two middle values if there is an even number of observations.
        /// </summary>
        /// <param name="token">Cancellation token.</param>
        /// <param name="selectionVector">List of row positions to consider for the median.</param>
        /// <param name="column">Column.</param>
        /// <returns>Median cell.</returns>
        public static Cell median(CancellationToken token, List<int> selectionVector, ColumnBase column)
        {

          // Odd number of array elements
          if (selectionVector.Count % 2 == 1)
          {
            // Example: Count 5 selects rank 2, the third smallest.
            return StatisticFunctions.quickSelect(token, selectionVector.Count / 2, selectionVector, column);
          }

          // Even number of array elements
          Cell cell1 = StatisticFunctions.quickSelect(token, selectionVector.Count / 2 - 1, selectionVector, column);
          // Example: Count 4 averages ranks 1 and 2. With values 3 and 8 the result is 5.5.
          // Non-number cells end in systemfail.
          Cell cell2 = StatisticFunctions.quickSelect(token, selectionVector.Count / 2, selectionVector, column);
          if (cell1 is Cell.Number lower && cell2 is Cell.Number upper)
            return Cell.NewNumber((0.5m * (lower.Item + upper.Item)));

          return Helper.systemfail<Cell>(fp.cja(-1604496359));
        }

        /// <summary>
        /// Returns the value at the possibly fractional rank <paramref name="n"/> using the quickselect algorithm,
        /// interpolating linearly between the two neighbouring ranks.
        /// </summary>
        /// <param name="token">Cancellation token.</param>
        /// <param name="n">Zero-based, possibly fractional rank.</param>
        /// <param name="selectionVector">List of row positions to consider.</param>
        /// <param name="column">Column.</param>
        /// <returns>Value at rank <paramref name="n"/>, possibly interpolated.</returns>
        internal static Cell quickSelect(CancellationToken token, decimal n, List<int> selectionVector, ColumnBase column)
        {

          // The cast truncates. For n=2.25, rank is 2 and frac is 0.25. Neighbours 10 and 20 give
          // 10+0.25*10=12.5.
          int rank = (int)n;
          decimal frac = n % 1;

          // A whole rank needs one selection and never reads rank+1. That would be past the end
          // when n=Count-1.
          if (frac == 0)
          {
            return quickSelect(token, rank, selectionVector, column);
          }
          Cell nLowerElement = quickSelect(token, rank, selectionVector, column);
          Cell nUpperElement = quickSelect(token, rank + 1, selectionVector, column);
          if (nLowerElement is Cell.Number lower && nUpperElement is Cell.Number upper)
            return Cell.NewNumber(lower.Item + (frac * (upper.Item - lower.Item)));

          return Helper.systemfail<Cell>(fp.cja(-1604496359));
        }

        /// <summary>
        /// Returns the value around <paramref name="percentile"/> using the <c>Excel PERCENTILE.INC</c> method.
        /// https://support.office.com/en-za/article/percentile-inc-function-680f9539-45eb-410b-9a5e-c1355e5fe2ed#BM3
        /// </summary>
        /// <param name="percentile">Percentile: 0 smaller or equal to p smaller or equal to 1.</param>
        /// <param name="token">Cancellation token.</param>
        /// <param name="selectionVector">List of row positions to consider for this percentile.</param>
        /// <param name="column">Column.</param>
        /// <returns>Value around percentile, possibly interpolated.</returns>
        public static Cell percentileInc(decimal percentile, CancellationToken token, List<int> selectionVector, ColumnBase column)
        {
            // The rank is p*(Count-1). With Count 5 and p=0.3, the rank is 1.2, between ranks 1
            // and 2. With p=1 the rank is exactly 4, so no interpolation is needed.
            return quickSelect(token, percentile * (Convert.ToDecimal(selectionVector.Count) - new decimal(1, 0, 0, false, 0)), selectionVector, column);
        }

        /// <summary>
        /// Returns the value around <paramref name="percentile"/> using the <c>Excel PERCENTILE.EXC</c> method.
        /// https://support.office.com/en-us/article/percentile-exc-function-bbaa7204-e9e1-4010-85bf-c31dc5dce4ba#BM1
        /// </summary>
        /// <param name="percentile">Percentile: 0 smaller than p smaller than 1.</param>
        /// <param name="token">Cancellation token.</param>
        /// <param name="selectionVector">List of row positions to consider for this percentile.</param>
        /// <param name="column">Column.</param>
        /// <returns>Value around percentile, possibly interpolated.</returns>
        public static FSharpOption<Cell> percentileExc(decimal percentile, CancellationToken token, List<int> selectionVector, ColumnBase column)
        {
          // The rank is p*(Count+1)-1. With Count 4 and p=0.5, the rank is 1.5. A rank below
          // zero or above Count-1 yields no value.
          var n = percentile * (Convert.ToDecimal(selectionVector.Count) + new decimal(1, 0, 0, false, 0)) - new decimal(1, 0, 0, false, 0);
          if (n >= new decimal(0, 0, 0, false, 0) && n <= Convert.ToDecimal(selectionVector.Count) - new decimal(1, 0, 0, false, 0))
            return FSharpOption<Cell>.Some(quickSelect(token, n, selectionVector, column));

          // null is the F# representation of None.
          return null;
        }

        /// <summary>
        /// Returns the nearest rank percentile value around <paramref name="percentile"/>.
        /// https://en.wikipedia.org/wiki/Percentile#The_nearest-rank_method
        /// </summary>
        /// <param name="percentile">Percentile: 0 smaller than p smaller than 1.</param>
        /// <param name="token">Cancellation token.</param>
        /// <param name="selectionVector">List of row positions to consider for this percentile.</param>
        /// <param name="column">Column.</param>
        /// <returns>Value at nearest rank to percentile, without interpolation.</returns>
        public static Cell percentileNearestRank(decimal percentile, CancellationToken token, List<int> selectionVector, ColumnBase column)
        {
            // Use Ceiling function for both small and large percentiles!
            return quickSelect(token, (int)decimal.Ceiling(percentile*Convert.ToDecimal(selectionVector.Count)-new decimal(1, 0, 0, false, 0)), selectionVector, column);
        }

        /// <summary>
        /// Cancellation is checked before each read. Non-number cells end in systemfail instead of
        /// being skipped.
        /// </summary>
        internal static decimal numberAt(CancellationToken token, ColumnBase column, int position)
        {
          token.ThrowIfCancellationRequested();
          Cell cell = column.GetItem(position);
          if (cell is Cell.Number n)
            return n.Item;

          return Helper.systemfail<decimal>(fp.cja(-1604496185));
        }

        /// <summary>
        /// Returns the squared deviation of the cell at <paramref name="position"/> from <paramref name="mean"/>.
        /// </summary>
        /// <param name="token">Cancellation token.</param>
        /// <param name="column">Column.</param>
        /// <param name="mean">Mean.</param>
        /// <param name="position">Cell index</param>
        internal static decimal squaredDeviation(CancellationToken token, ColumnBase column, decimal mean, int position)
        {
          token.ThrowIfCancellationRequested();
          Cell item = column.GetItem(position);
          if (item is Cell.Number n)
          {
            // The mean is supplied, not computed here. Value 7 with mean 5 gives 4.
            decimal num = n.Item - mean;
            return num * num;
          }
          return Helper.systemfail<decimal>(fp.cja(-1604496185));
        }

        internal static decimal squaredDeviationSample(CancellationToken token, ColumnBase column, decimal mean, int position)
        {
          token.ThrowIfCancellationRequested();
          Cell item = column.GetItem(position);
          if (item is Cell.Number n)
          {
            decimal num = n.Item - mean;
            return num * num;
          }
          return Helper.systemfail<decimal>(fp.cja(-1604496185));
        }

        public static decimal standardDeviationPopulation(
          CancellationToken token,
          List<int> selectionVector,
          ColumnBase column)
        {
          // The square root goes through double. Converting back to decimal keeps at most about 15
          // significant digits.
          return Convert.ToDecimal(Math.Sqrt(Convert.ToDouble(variancePopulation(token, selectionVector, column))));
        }

        public static FSharpOption<decimal> standardDeviationSample(
          CancellationToken token,
          List<int> selectionVector,
          ColumnBase column)
        {
            // None from varianceSample stays None. Some v becomes Some sqrt(v).
            return OptionModule.Map(StatisticFunctions.SquareRoot.Instance, varianceSample(token, selectionVector, column));
        }

        public static decimal standardErrorPopulation(CancellationToken token, List<int> selectionVector, ColumnBase column)
        {
          // Standard error is deviation/sqrt(Count). Variance 16 with Count 4 gives 4/2=2.
          return (Convert.ToDecimal(Math.Sqrt(Convert.ToDouble(variancePopulation(token, selectionVector, column))))) / Convert.ToDecimal(Math.Sqrt(selectionVector.Count));
        }

        public static FSharpOption<decimal> standardErrorSample(CancellationToken token, List<int> selectionVector, ColumnBase column)
        {
          // Same formula as the population case. The count is read when the option is mapped.
          return OptionModule.Map(new StatisticFunctions.DivideBySqrtCount(selectionVector), StatisticFunctions.standardDeviationSample(token, selectionVector, column));
        }

        [Serializable]
        internal sealed class RandomPivot : OptimizedClosures.FSharpFunc<List<int>, ColumnBase, Cell>
        {
            [DebuggerNonUserCode]
            internal RandomPivot()
            {
            }

            internal static readonly StatisticFunctions.RandomPivot Instance = new StatisticFunctions.RandomPivot();

            public override Cell Invoke(List<int> selectionVector, ColumnBase column)
            {
                // Select pivot randomly
                return column.GetItem(selectionVector[StatisticFunctions.randomGenerator.Next() % selectionVector.Count]);
            }
        }

        [Serializable]
        internal sealed class SquareRoot : FSharpFunc<decimal, decimal>
        {
            [DebuggerNonUserCode]
            internal SquareRoot()
            {
            }

            internal static readonly StatisticFunctions.SquareRoot Instance = new StatisticFunctions.SquareRoot();

            public override decimal Invoke(decimal value)
            {
                return Convert.ToDecimal(Math.Sqrt(Convert.ToDouble(value)));
            }
        }

        [Serializable]
        internal sealed class DivideBySqrtCount : FSharpFunc<decimal, decimal>
        {
            /// <summary>
            /// Keeps the list rather than its count, so Count is read at Invoke time.
            /// </summary>
            public List<int> selectionVector;

            [DebuggerNonUserCode]
            internal DivideBySqrtCount(List<int> selectionVector)
            {
                this.selectionVector = selectionVector;
            }

            public override decimal Invoke(decimal value)
            {
                return value / Convert.ToDecimal(Math.Sqrt(this.selectionVector.Count));
            }
        }
    }
}
