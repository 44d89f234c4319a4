using System;
using System.Globalization;
using System.Numerics;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// Range checks and conversions of .NET values to cells: numbers become decimals only inside the decimal
    /// range, dates become OLE Automation date numbers only from 0100-01-01 on (the first day ToOADate takes).
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ConverterHelper
    {
        private static readonly DateTime FirstOADate = new DateTime(100, 1, 1);

        public static bool doubleCanBeConvertedToDecimal(double value) =>
            !double.IsNaN(value) && value < (double)decimal.MaxValue && value > (double)decimal.MinValue;

        public static bool floatCanBeConvertedToDecimal(float value) =>
            !float.IsNaN(value) && value < (float)decimal.MaxValue && value > (float)decimal.MinValue;

        public static bool bigIntegerCanBeConvertedToDecimal(BigInteger value) =>
            value <= (BigInteger)decimal.MaxValue && value >= (BigInteger)decimal.MinValue;

        /// <summary>True for a whole number that an int holds.</summary>
        public static bool decimalCanBeConvertedToInteger(decimal value) =>
            decimal.Truncate(value) == value && value <= int.MaxValue && value >= int.MinValue;

        /// <summary>True for a whole number that a long holds.</summary>
        public static bool decimalCanBeConvertedToLong(decimal value) =>
            decimal.Truncate(value) == value && value <= long.MaxValue && value >= long.MinValue;

        public static bool dateTimeCanBeConvertedToOADate(DateTime value) => value >= FirstOADate;

        public static bool dateOnlyCanBeConvertedToOADate(DateOnly value) => value.ToDateTime(TimeOnly.MinValue) >= FirstOADate;

        public static decimal convertDateOnlyToOADate(DateOnly value) => Convert.ToDecimal(value.ToDateTime(TimeOnly.MinValue).ToOADate());

        /// <summary>The OLE Automation date number of the value, or an Error cell when it is out of that range.</summary>
        public static Cell convertDateTime(DateTime value) =>
            dateTimeCanBeConvertedToOADate(value)
                ? Cell.NewNumber(Convert.ToDecimal(value.ToOADate()))
                : Cell.NewError("Date is out of range: " + value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));

        public static Cell convertDateOnly(DateOnly value) =>
            dateOnlyCanBeConvertedToOADate(value)
                ? Cell.NewNumber(convertDateOnlyToOADate(value))
                : Cell.NewError("Date is out of range: " + value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

        /// <summary>The UTC time of the value, as <see cref="convertDateTime"/> gives it.</summary>
        public static Cell convertDateTimeOffset(DateTimeOffset value) => convertDateTime(value.UtcDateTime);

        /// <summary>A Number inside the decimal range; outside it the digits as Text or an Error cell.</summary>
        public static Cell convertBigInteger(BigInteger value, bool addOutOfRangeAsText)
        {
            if (bigIntegerCanBeConvertedToDecimal(value))
            {
                return Cell.NewNumber((decimal)value);
            }

            string text = value.ToString(CultureInfo.InvariantCulture);
            return addOutOfRangeAsText ? Cell.NewText(text) : Cell.NewError("Value is out of range for a decimal: " + text);
        }
    }
}
