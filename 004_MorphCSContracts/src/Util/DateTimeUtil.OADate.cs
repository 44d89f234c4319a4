using System;
using System.Globalization;
using Morph.FSContracts;

namespace Morph.CSContracts.Util
{
    public static partial class DateTimeUtil
    {
        /// <summary>
        /// A date kept as the numeric text of an OLE Automation date (as conditions save their date literals);
        /// null for an empty text, a text that is no number, or a number outside the date range.
        /// </summary>
        public static DateTime? ParseOADateNullable(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            if (!decimal.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number)
                || !ContractsUtil.IsOADate(number))
            {
                return null;
            }
            return DateTime.FromOADate((double)number);
        }

        /// <summary>
        /// The date and time a cell holds: a number cell as an OLE Automation date, a text cell when it reads as a
        /// date (invariant culture first, then the current one). False for any other cell.
        /// </summary>
        public static bool TryConvertCellToDateTime(Cell cell, out DateTime value)
        {
            DateTime? date = ContractsUtil.CellToDateTime(cell);
            if (date != null)
            {
                value = date.Value;
                return true;
            }
            if (cell is Cell.Text text
                && (DateTime.TryParse(text.Item, CultureInfo.InvariantCulture, DateTimeStyles.None, out value)
                    || DateTime.TryParse(text.Item, CultureInfo.CurrentCulture, DateTimeStyles.None, out value)))
            {
                return true;
            }
            value = default;
            return false;
        }

        /// <summary>
        /// True when the time of day is midnight (the value is a date only).
        /// </summary>
        public static bool IsZeroTime(DateTime value)
        {
            return value.TimeOfDay == TimeSpan.Zero;
        }

        /// <summary>
        /// True for a number cell that holds an OLE Automation date at midnight.
        /// </summary>
        public static bool IsZeroTime(Cell cell)
        {
            return cell is Cell.Number number && ContractsUtil.IsOADate(number.Item)
                && IsZeroTime(DateTime.FromOADate((double)number.Item));
        }
    }
}
