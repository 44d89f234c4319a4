using System;
using System.Globalization;
using Morph.FSContracts;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// The .NET pattern of each column format (Formatter.GetNumberFormatString). NoFormat has none: the number is
        /// written as it is.
        /// </summary>
        private static string NumberFormatPattern(ColumnFormat format)
        {
            string pattern = Formatter.GetNumberFormatString(format);
            return pattern.Length == 0 ? null : pattern;
        }

        /// <summary>
        /// The number as a column of the given format shows it, with no culture given (as the column profile calls it).
        /// </summary>
        public static string FormatNumber(this decimal number, ColumnFormat format)
        {
            return FormatNumber(number, format, null);
        }

        /// <summary>
        /// A number as the column format shows it: date formats read it as an OLE Automation date, the other
        /// formats round it to their decimals. A number outside the date range is written as it is. A null
        /// culture means the current culture; no number (a calculated parameter not evaluated) gives "".
        /// </summary>
        public static string FormatNumber(decimal? number, ColumnFormat format, CultureInfo culture)
        {
            if (!number.HasValue)
            {
                return string.Empty;
            }
            decimal value = number.Value;
            string pattern = NumberFormatPattern(format);
            if (pattern == null)
            {
                return value.ToString(culture);
            }
            if (IsDateColumnFormat(format))
            {
                double oaDate = (double)value;
                if (oaDate < -657435.0 || oaDate >= 2958466.0)
                {
                    return value.ToString(culture);
                }
                return DateTime.FromOADate(oaDate).ToString(pattern, culture);
            }
            return value.ToString(pattern, culture);
        }

        /// <summary>
        /// FormatNumber written into the given buffer when it is long enough (no allocation), else into a new string.
        /// </summary>
        public static ReadOnlySpan<char> FormatNumber(decimal value, ColumnFormat format, Span<char> buffer, CultureInfo culture)
        {
            string pattern = NumberFormatPattern(format);
            if (pattern != null && IsDateColumnFormat(format))
            {
                return FormatNumber(value, format, culture).AsSpan();
            }
            if (value.TryFormat(buffer, out int written, pattern, culture))
            {
                return buffer.Slice(0, written);
            }
            return FormatNumber(value, format, culture).AsSpan();
        }

        /// <summary>
        /// The text of a cell as a column of the given format shows it: numbers through FormatNumber, every other
        /// cell as its Content. No format (a column whose format is not known) writes numbers as they are.
        /// </summary>
        public static string GetCellText(this Cell cell, ColumnFormat? format, CultureInfo culture)
        {
            if (cell is Cell.Number number)
            {
                return FormatNumber(number.Item, format ?? ColumnFormat.NoFormat, culture);
            }
            return cell.Content;
        }
    }
}
