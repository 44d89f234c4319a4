using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Core;
using Cell = Morph.FSContracts.Cell;
using ColumnBase = Morph.FSContracts.ColumnBase;

internal static partial class Statistics
{
    /// <summary>
    /// The sample variance of the rows' numbers: the squared deviations from their mean, summed
    /// and divided by n - 1. Every row must hold a number (SquaredDeviation fails on any other
    /// cell) and there must be at least two rows.
    /// </summary>
    internal static decimal Variance(CancellationToken token, List<int> rows, ColumnBase column)
    {
        decimal sum = 0m;
        foreach (int row in rows)
        {
            if (column.GetItem(row) is Cell.Number number)
            {
                sum += number.Item;
            }
        }
        decimal mean = sum / rows.Count;
        decimal squares = 0m;
        foreach (int row in rows)
        {
            squares += SquaredDeviation(token, column, mean, row);
        }
        return squares / (rows.Count - 1);
    }

    /// <summary>
    /// The sample variance, or None when there are fewer than two rows.
    /// </summary>
    internal static FSharpOption<decimal> TryVariance(CancellationToken token, List<int> rows, ColumnBase column)
    {
        if (rows.Count < 2)
        {
            return null;
        }
        return FSharpOption<decimal>.Some(Variance(token, rows, column));
    }
}
