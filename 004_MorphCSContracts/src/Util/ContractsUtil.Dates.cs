using System;
using Morph.FSContracts;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// True for the column formats that show numbers as dates (with or without the time).
        /// </summary>
        public static bool IsDateColumnFormat(this ColumnFormat format)
        {
            return format >= ColumnFormat.DateMDYY && format <= ColumnFormat.DateDDMMYYYY;
        }

        /// <summary>
        /// True for the column formats that show numbers as numbers or percentages (with or without thousand
        /// separators and decimals): those between Number and PercentageWithDecimalPoint.
        /// </summary>
        public static bool IsNumericColumnFormat(this ColumnFormat format)
        {
            return format >= ColumnFormat.Number && format <= ColumnFormat.PercentageWithDecimalPoint;
        }

        /// <summary>
        /// True for the date column formats that show no time of day.
        /// </summary>
        public static bool IsDateWithoutTimeColumnFormat(ColumnFormat format)
        {
            return IsDateColumnFormat(format)
                && format != ColumnFormat.DateDDMMMYYYYHHMMSS
                && format != ColumnFormat.DateDDMMMYYYYHMMSSAMPM;
        }

        /// <summary>
        /// True for a number cell whose value is a valid OLE Automation date (see IsOADate).
        /// </summary>
        public static bool IsCellOADate(Cell cell)
        {
            return cell is Cell.Number number && IsOADate(number.Item);
        }

        /// <summary>
        /// The date and time a number cell holds as an OLE Automation date; null for any other cell or a number
        /// outside the date range.
        /// </summary>
        public static DateTime? CellToDateTime(Cell cell)
        {
            if (cell is Cell.Number number && IsOADate(number.Item))
            {
                return DateTime.FromOADate((double)number.Item);
            }

            return null;
        }

        /// <summary>
        /// The date part of a date and time in ISO 8601 form (yyyy-MM-dd), as the expression editors insert it.
        /// </summary>
        public static string FormatDateTimeAsIsoDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
