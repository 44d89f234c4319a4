/*
 * Guesses how a column should be formatted or typed by sampling its cells through IField.Sample,
 * nulls included, and counting cells that fall into numeric ranges, pass whole-number tests or are
 * text. SuggestNumberFormat picks a text, date or date-time format, while
 * suggestColumnTypeWithConfig compares each count against a caller-given fraction and uses
 * IsOutsideInt32 to tell integers from other numbers.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices
{
    public static class TypeDetector
    {
        public static ColumnFormat SuggestNumberFormat(
            IField field)
        {
            int sampleSize = 20;
            var fullSample = field.Sample(
                sampleSize, includeNulls: true);
            // S counts every sampled cell, nulls and non-numbers too, so those cells weigh against
            // the date share below.
            int S = fullSample.Length;

            Cell[] sample = Array.FindAll(fullSample, a =>
                a.IsNumber &&
                ((Cell.Number)a).Item > 25569m &&
                ((Cell.Number)a).Item < 47484m);

            int isDate = sample.Length;
            // Only cells already inside the date range are checked for a fractional part.
            int isNonInt = Array.FindAll(sample, a =>
                a.IsNumber &&
                ((Cell.Number)a).Item is var x &&
                decimal.Truncate(x) != x).Length;
            // At least 80% of the sample must be in range: with S = 20, 16 such cells give 0.8 and
            // pass, while 15 give 0.75 and fall back to text. One fractional in-range value then
            // turns Date into DateTime.
            if (S == 0 || ((double)isDate) / ((double)S) < 0.8)
                return ColumnFormat.Text;
            else if (isNonInt > 0)
                return ColumnFormat.DateTime;
            else
                return ColumnFormat.Date;
        }

        internal static bool IsOutsideInt32(decimal value)
        {
            // Returns true for any fractional value as well as for whole values beyond int range,
            // so both 2.5 and 3000000000 count as outside.
            return decimal.Truncate(value) != value
                || value > Convert.ToDecimal(int.MaxValue)
                || value < Convert.ToDecimal(int.MinValue);
        }

        public static ColumnType suggestColumnTypeWithConfig(
            int sampleSize, double confidencePercentage, IField field)
        {
            Func<ColumnType> isInt = delegate ()
            {
                Cell[] sample = field.Sample(sampleSize, includeNulls: true);

                double dateCount = Array.FindAll(sample, a =>
                a.IsNumber &&
                ((Cell.Number)a).Item > 10959m &&
                ((Cell.Number)a).Item < 65747m).Length;

                double numCount = Array.FindAll(sample, a =>
                a.IsNumber).Length;

                double textCount = Array.FindAll(sample, a =>
                a.IsText).Length;

                double sampleCount = sample.Length;

                if (sampleCount == 0)
                    return ColumnType.Mixed;
                else if (dateCount >= sampleCount *
                    confidencePercentage)
                {
                    return ColumnType.Date;
                }
                else if (numCount >= sampleCount *
                    confidencePercentage)
                {
                    foreach (Cell a in sample)
                        if (a.IsNumber)
                            if (IsOutsideInt32(((Cell.Number)a).Item))
                                return ColumnType.Number;

                    return ColumnType.Integer;
                }
                else if (textCount >= sampleCount *
                    confidencePercentage)
                {
                    return ColumnType.Text;
                }
                else
                    return ColumnType.Mixed;
            };
            return isInt();
        }

    }
}
