using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.Engine.Statistic
{
    public static partial class StatisticFunctions
    {
        /// <summary>
        /// The mean of the number cells at the rows of <paramref name="selectionVector"/>; every
        /// selected cell must be a number (numberAt fails otherwise).
        /// </summary>
        internal static decimal mean(CancellationToken token, List<int> selectionVector, ColumnBase column)
        {
            decimal sum = 0M;
            foreach (int position in selectionVector)
                sum += numberAt(token, column, position);
            return sum / selectionVector.Count;
        }

        /// <summary>
        /// Population variance: the mean squared deviation from the mean over all selected rows
        /// (divides by the count).
        /// </summary>
        public static decimal variancePopulation(CancellationToken token, List<int> selectionVector, ColumnBase column)
        {
            decimal average = mean(token, selectionVector, column);
            decimal sum = 0M;
            foreach (int position in selectionVector)
                sum += squaredDeviation(token, column, average, position);
            return sum / selectionVector.Count;
        }

        /// <summary>
        /// Sample variance: the squared deviations divided by count - 1; None when fewer than two
        /// rows are selected.
        /// </summary>
        public static FSharpOption<decimal> varianceSample(CancellationToken token, List<int> selectionVector, ColumnBase column)
        {
            if (selectionVector.Count < 2)
                return null;
            decimal average = mean(token, selectionVector, column);
            decimal sum = 0M;
            foreach (int position in selectionVector)
                sum += squaredDeviationSample(token, column, average, position);
            return FSharpOption<decimal>.Some(sum / (selectionVector.Count - 1));
        }
    }
}
