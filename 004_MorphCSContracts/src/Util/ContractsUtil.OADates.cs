using System;
using System.Globalization;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// Date and time written the same way in every culture (sortable, without time zone).
        /// </summary>
        public const string UniversalDateTimeFormat = "yyyy'-'MM'-'dd' 'HH':'mm':'ss";

        /// <summary>
        /// True when the date lies in the range an OLE Automation date can hold (see IsOADate), so that it can be
        /// kept as a number.
        /// </summary>
        public static bool IsDateTimeOADate(DateTime value)
        {
            // The range ends with the last day a DateTime can hold, 9999-12-31.
            return value >= new DateTime(100, 1, 1);
        }

        /// <summary>
        /// The date as the numeric text of its OLE Automation date (invariant culture), as a condition keeps a date
        /// value and DateTimeUtil.ParseOADateNullable reads it back.
        /// </summary>
        public static string FormatDateTimeAsOADate(DateTime value)
        {
            return ((decimal)value.ToOADate()).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The OLE Automation date a number stands for, written with the format in the culture (the current one
        /// when null); a number outside the date range is written as a plain number.
        /// </summary>
        public static string FormatNumberAsDate(decimal number, string format, CultureInfo culture)
        {
            culture ??= CultureInfo.CurrentCulture;
            if (!IsOADate(number))
            {
                return number.ToString(culture);
            }
            return DateTime.FromOADate((double)number).ToString(format, culture);
        }

        /// <summary>
        /// The OLE Automation date a number stands for, written with the format in the invariant culture (as SQL
        /// literals are written); null for a number outside the date range.
        /// </summary>
        public static string FormatNumberAsDateUnsafe(decimal number, string format)
        {
            if (!IsOADate(number))
            {
                return null;
            }
            return DateTime.FromOADate((double)number).ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The OLE Automation date a number cell holds, written as FormatNumberAsDateUnsafe writes it; null for
        /// any other cell.
        /// </summary>
        public static string FormatNumberAsDateUnsafe(Morph.FSContracts.Cell cell, string format)
        {
            return cell is Morph.FSContracts.Cell.Number number ? FormatNumberAsDateUnsafe(number.Item, format) : null;
        }
    }
}
