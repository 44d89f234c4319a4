using System;

namespace Morph.FSContracts
{
    /// <summary>
    /// Format strings of the column formats, as metadata lists a column's number format and as conversion
    /// descriptions name it.
    /// </summary>
    public static class Formatter
    {
        /// <summary>
        /// The .NET format string of a column format (the separators of the date formats are the plain reading of
        /// the formats' names); NoFormat has none and gives an empty string.
        /// </summary>
        public static string GetNumberFormatString(ColumnFormat format)
        {
            switch (format)
            {
                case ColumnFormat.Number: return "0";
                case ColumnFormat.NumberWithThousandSeparator: return "#,##0";
                case ColumnFormat.NumberWithDecimalPoint: return "0.00";
                case ColumnFormat.NumberWithThousandSeparatorAndDecimalPoint: return "#,##0.00";
                case ColumnFormat.Percentage: return "0%";
                case ColumnFormat.PercentageWithDecimalPoint: return "0.00%";
                case ColumnFormat.DateMDYY: return "M/d/yy";
                case ColumnFormat.DateYYYYMMDD: return "yyyy/MM/dd";
                case ColumnFormat.DateYYYYMMDD_DashSeparated: return "yyyy-MM-dd";
                case ColumnFormat.DateDDMMMYYYY: return "dd-MMM-yyyy";
                case ColumnFormat.DateDDMMMYYYYHHMMSS: return "dd-MMM-yyyy HH:mm:ss";
                case ColumnFormat.DateDDMMMYYYYHMMSSAMPM: return "dd-MMM-yyyy h:mm:ss tt";
                case ColumnFormat.DateDDMMYYYY: return "dd/MM/yyyy";
                default: return string.Empty;
            }
        }
    }
}
