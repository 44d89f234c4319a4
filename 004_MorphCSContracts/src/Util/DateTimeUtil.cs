using System;
using System.Globalization;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Conversions of dates and times.
    /// </summary>
    public static partial class DateTimeUtil
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 00:00 UTC. A local time is taken as local and converted; an unspecified
        /// kind is taken as UTC.
        /// </summary>
        public static long ToUnixTimestampMilliseconds(this DateTime dateTime)
        {
            DateTime utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return new DateTimeOffset(utc).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// The UTC time the given milliseconds since 1970-01-01 00:00 UTC stand for.
        /// </summary>
        public static DateTime FromUnixTimestampMilliseconds(this long milliseconds)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;
        }

        /// <summary>
        /// Reads an ISO 8601 date and time (as the round-trip "o" format writes it); a trailing "Z" or offset keeps
        /// its kind (UTC), a value without one is read as written.
        /// </summary>
        public static DateTime ParseISO8601Date(string value)
        {
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// <see cref="ParseISO8601Date"/>, with null for a null or empty value.
        /// </summary>
        public static DateTime? ParseISO8601DateNullable(string value)
        {
            return string.IsNullOrEmpty(value) ? null : ParseISO8601Date(value);
        }
    }
}
