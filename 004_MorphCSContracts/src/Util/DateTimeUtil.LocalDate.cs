using System;
using System.Globalization;

namespace Morph.CSContracts.Util
{
    public static partial class DateTimeUtil
    {
        /// <summary>
        /// The text form of a local date kept in a text column ("2026-03-07"): it sorts as the dates
        /// do, so range filters can compare the text.
        /// </summary>
        public static string ToLocalDateString(this DateTime date) => date.ToString(LocalDateFormat, CultureInfo.InvariantCulture);

        /// <summary>Reads the text form written by <see cref="ToLocalDateString"/>.</summary>
        public static DateTime ParseStringAsLocalDate(string value) =>
            DateTime.ParseExact(value, LocalDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

        private const string LocalDateFormat = "yyyy-MM-dd";
    }
}
