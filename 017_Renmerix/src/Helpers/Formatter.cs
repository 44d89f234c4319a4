using System;
using System.Globalization;

namespace Helpers
{
    /// <summary>
    /// How the scheduler shows dates and times to the user.
    /// </summary>
    public static class Formatter
    {
        /// <summary>
        /// The date and time in the current culture's short date and time, e.g. "13/12/2026 10:30".
        /// </summary>
        public static string date(DateTime dateTime) => date(dateTime, false);

        /// <summary>
        /// As date(dateTime); withSeconds adds the seconds.
        /// </summary>
        public static string date(DateTime dateTime, bool withSeconds)
            => dateTime.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " "
                + (withSeconds ? CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern : CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern),
                CultureInfo.CurrentCulture);
    }
}
