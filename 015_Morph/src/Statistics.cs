/*
 * Computes order statistics and measures of spread over a subset of a column's rows, given as a
 * list of row indexes. Ranks are found by quickselect with a randomly picked pivot cell, so the
 * whole list is never sorted. Median and percentile functions build on that selection and
 * interpolate linearly when a position falls between two ranks. Interpolation and the deviation
 * helpers need Number cells and call systemfail otherwise. The Try variants return null, which is
 * F#'s None, where they give no result.
 */
using System;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataServices;
using Morph.CSContracts.Network;
using System.Collections.Generic;
using Morph.FSContracts.Goodies;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Morph.Engine.Email;
using MailKit.Security;
using LanguagePrimitives = Microsoft.FSharp.Core.LanguagePrimitives;
using Cell = Morph.FSContracts.Cell;
using ColumnBase = Morph.FSContracts.ColumnBase;

#pragma warning disable CS1998

internal static partial class Statistics
{
    internal static Random RandomSource
    {
        get { return SharedRandom.Instance; }
    }

    /// <summary>
    /// Picks the pivot from a random position among the rows; Next() is non-negative, so the modulo
    /// stays in range, and rows must not be empty.
    /// </summary>
    private static readonly Func<List<int>, ColumnBase, Cell> RandomPicker =
        (rows, column) => column.GetItem(rows[RandomSource.Next() % rows.Count]);

    /// <summary>
    /// Returns the cell of zero-based rank k among the rows' cells, using F# generic equality and
    /// ordering. Each pass splits the rows into cells below, equal to and above the pivot, then
    /// keeps only the group that holds rank k. Example: cells 5,1,3,3,9 with k=2 and pivot 3 give
    /// lows [1], pivots [3,3], highs [5,9]; 2 is not below 1 but is below 3, so 3 is returned.
    /// </summary>
    internal static Cell QuickSelect(Func<List<int>, ColumnBase, Cell> choosePivot, CancellationToken token, int k, List<int> rows, ColumnBase column)
    {
        while (true)
        {
            if (rows.Count == 1)
            {
                return column.GetItem(rows[0]);
            }

            Cell pivot = choosePivot(rows, column);
            var lows = new List<int>();
            var highs = new List<int>();
            var pivots = new List<int>();

            foreach (int row in rows)
            {
                token.ThrowIfCancellationRequested();
                Cell cell = column.GetItem(row);
                // Cells equal to the pivot form their own group, so a list made only of duplicates
                // ends in one pass through the middle branch.
                if (cell.Equals(pivot, LanguagePrimitives.GenericEqualityComparer))
                {
                    pivots.Add(row);
                }
                else if (LanguagePrimitives.HashCompare.GenericLessThanIntrinsic(cell, pivot))
                {
                    lows.Add(row);
                }
                else
                {
                    highs.Add(row);
                }
            }

            if (k < lows.Count)
            {
                rows = lows;
            }
            else if (k < lows.Count + pivots.Count)
            {
                return pivot;
            }
            else
            {
                // Rank k is shifted past the discarded low and pivot groups so that it counts from
                // the start of the high group.
                k = k - lows.Count - pivots.Count;
                rows = highs;
            }
        }
    }

    internal static Cell SelectOrdinal(CancellationToken token, int k, List<int> rows, ColumnBase column)
    {
        return QuickSelect(RandomPicker, token, k, rows, column);
    }

    /// <summary>
    /// An odd count takes the middle rank. An even count averages the two middle ranks: sorted
    /// values 2,4,6,8 give ranks 1 and 2, so 0.5*(4+6)=5.
    /// </summary>
    internal static Cell Median(CancellationToken token, List<int> rows, ColumnBase column)
    {
        if (rows.Count % 2 == 1)
        {
            return SelectOrdinal(token, rows.Count / 2, rows, column);
        }

        Cell lower = SelectOrdinal(token, rows.Count / 2 - 1, rows, column);
        Cell upper = SelectOrdinal(token, rows.Count / 2, rows, column);
        if (lower is Cell.Number lowerNumber && upper is Cell.Number upperNumber)
        {
            return Cell.NewNumber(0.5m * (lowerNumber.Item + upperNumber.Item));
        }
        return Morph.FSContracts.Helper.systemfail<Cell>(StringLookup.LookupString(-1667742541));
    }

    /// <summary>
    /// position is a zero-based fractional rank: its whole part picks a rank and its fraction
    /// interpolates toward the next rank. Example: position 2.25 with rank-2 value 10 and rank-3
    /// value 20 gives 10+0.25*(20-10)=12.5.
    /// </summary>
    internal static Cell Percentile(CancellationToken token, decimal position, List<int> rows, ColumnBase column)
    {
        int index = (int)position;
        decimal fraction = position % 1m;
        // A whole position needs a single selection and no numeric check, so a cell of any type
        // can be returned.
        if (fraction == 0m)
        {
            return SelectOrdinal(token, index, rows, column);
        }

        Cell lower = SelectOrdinal(token, index, rows, column);
        Cell upper = SelectOrdinal(token, index + 1, rows, column);
        if (lower is Cell.Number lowerNumber && upper is Cell.Number upperNumber)
        {
            decimal low = lowerNumber.Item;
            decimal high = upperNumber.Item;
            return Cell.NewNumber(low + fraction * (high - low));
        }
        return Morph.FSContracts.Helper.systemfail<Cell>(StringLookup.LookupString(-1667742541));
    }

    internal static Cell Quantile(decimal quantile, CancellationToken token, List<int> rows, ColumnBase column)
    {
        // Maps a quantile in 0..1 onto ranks 0..n-1: 0.5 gives position 2 with 5 rows and position
        // 1.5 with 4 rows.
        return Percentile(token, quantile * (Convert.ToDecimal(rows.Count) - 1m), rows, column);
    }

    internal static FSharpOption<Cell> TryQuantile(decimal quantile, CancellationToken token, List<int> rows, ColumnBase column)
    {
        // Uses (n+1) positioning: quantile 0.25 with 7 rows gives 0.25*8-1=1, which is the second
        // smallest value.
        decimal position = quantile * (Convert.ToDecimal(rows.Count) + 1m) - 1m;
        // A position at or below zero, or past the last rank, gives None instead of being
        // extrapolated.
        if (position > 0m && position <= Convert.ToDecimal(rows.Count) - 1m)
        {
            return FSharpOption<Cell>.Some(Percentile(token, position, rows, column));
        }
        return null;
    }

    internal static Cell NearestRankPercentile(decimal quantile, CancellationToken token, List<int> rows, ColumnBase column)
    {
        // Nearest rank is the ceiling of q*n-1 with no interpolation: q=0.95 with 10 rows gives
        // ceiling(8.5)=9, the largest value.
        return SelectOrdinal(token, (int)decimal.Ceiling(quantile * Convert.ToDecimal(rows.Count) - 1m), rows, column);
    }

    /// <summary>
    /// Squares the distance of one row's numeric cell from the given mean; a cell that is not a
    /// number ends in systemfail.
    /// </summary>
    internal static decimal SquaredDeviation(CancellationToken token, ColumnBase column, decimal mean, int row)
    {
        token.ThrowIfCancellationRequested();
        if (column.GetItem(row) is Cell.Number number)
        {
            decimal deviation = number.Item - mean;
            return deviation * deviation;
        }
        return Morph.FSContracts.Helper.systemfail<decimal>(StringLookup.LookupString(-1667742526));
    }

    /// <summary>
    /// Same computation and the same failure rule as SquaredDeviation.
    /// </summary>
    internal static decimal SquaredDeviation2(CancellationToken token, ColumnBase column, decimal mean, int row)
    {
        token.ThrowIfCancellationRequested();
        if (column.GetItem(row) is Cell.Number number)
        {
            decimal deviation = number.Item - mean;
            return deviation * deviation;
        }
        return Morph.FSContracts.Helper.systemfail<decimal>(StringLookup.LookupString(-1667742526));
    }

    internal static decimal StandardDeviation(CancellationToken token, List<int> rows, ColumnBase column)
    {
        // The square root is taken in double, so the result has double precision rather than
        // decimal precision.
        return Convert.ToDecimal(Math.Sqrt(Convert.ToDouble(Variance(token, rows, column))));
    }

    internal static FSharpOption<decimal> TryStandardDeviation(CancellationToken token, List<int> rows, ColumnBase column)
    {
        FSharpOption<decimal> variance = TryVariance(token, rows, column);
        if (variance == null)
        {
            return null;
        }
        return FSharpOption<decimal>.Some(Convert.ToDecimal(Math.Sqrt(Convert.ToDouble(variance.Value))));
    }

    internal static decimal StandardError(CancellationToken token, List<int> rows, ColumnBase column)
    {
        // Divides the standard deviation by the square root of the row count: variance 4 over 16
        // rows gives 2/4=0.5.
        return Convert.ToDecimal(Math.Sqrt(Convert.ToDouble(Variance(token, rows, column)))) / Convert.ToDecimal(Math.Sqrt(rows.Count));
    }

    internal static FSharpOption<decimal> TryStandardError(CancellationToken token, List<int> rows, ColumnBase column)
    {
        // A None from the variance passes straight through; otherwise the same division as in
        // StandardError is applied.
        FSharpOption<decimal> deviation = TryStandardDeviation(token, rows, column);
        if (deviation == null)
        {
            return null;
        }
        return FSharpOption<decimal>.Some(deviation.Value / Convert.ToDecimal(Math.Sqrt(rows.Count)));
    }
}
