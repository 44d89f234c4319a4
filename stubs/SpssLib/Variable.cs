// Stand-in for the part of the SpssLib package that the first commit doesn't carry: the variable the SPSS import
// driver and the project's SpssLib.SpssDataset.Record use. See SpssReader.cs.
using System;
using System.Collections.Generic;

namespace SpssLib.SpssDataset
{
    /// <summary>One variable (column) of an SPSS file.</summary>
    public class Variable
    {
        /// <summary>Seconds from this moment give SPSS date and time values.</summary>
        private static readonly DateTime SpssEpoch = new DateTime(1582, 10, 14, 0, 0, 0, DateTimeKind.Unspecified);

        /// <summary>
        /// Print format types whose values are seconds since the SPSS epoch (DATE, TIME, DATETIME, ADATE, JDATE, DTIME,
        /// MOYR, QYR, WKYR, EDATE, SDATE). WKDAY and MONTH hold a day or month number (1-7, 1-12) and stay numbers.
        /// </summary>
        private static readonly HashSet<int> DateFormatTypes = new HashSet<int> { 20, 21, 22, 23, 24, 25, 28, 29, 30, 38, 39 };

        /// <summary>The position of the variable's value in a <see cref="Record"/>.</summary>
        public int Index { get; set; }

        public string Name { get; set; }

        public string Label { get; set; }

        /// <summary>0 for a numeric variable, the width in bytes for a string one.</summary>
        public int TextWidth { get; set; }

        /// <summary>The format type byte of the print format (5 for F, 1 for A, 20 for DATE...).</summary>
        public int PrintFormatType { get; set; }

        /// <summary>Labels by value: a number keys as (number, null), a string as (0, text).</summary>
        public IDictionary<Tuple<double, string>, string> ValueLabels { get; } = new Dictionary<Tuple<double, string>, string>();

        public bool IsNumeric => TextWidth == 0;

        public bool IsDate()
        {
            return IsNumeric && DateFormatTypes.Contains(PrintFormatType);
        }

        /// <summary>A value of a date variable (seconds since 14 October 1582) as a date.</summary>
        public DateTime AsDate(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            var seconds = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            // Time-only formats (TIME, DTIME) hold a duration; it is given on the SPSS epoch day, as the file has it.
            return SpssEpoch.AddSeconds(seconds);
        }

        /// <summary>A value of this variable as typed: a date for a date variable, else the value as read.</summary>
        public object GetValue(object value)
        {
            return IsDate() && value != null ? AsDate(value) : value;
        }

        public override string ToString() => Name;
    }
}
