using System;

namespace Morph.CSContracts.Util
{
    public static partial class DateTimeUtil
    {
        /// <summary>
        /// The same moment as a UTC time: a local or unspecified time is converted as local, a UTC time is kept.
        /// </summary>
        public static DateTime Utc(this DateTime dateTime)
        {
            return dateTime.ToUniversalTime();
        }

        /// <summary>
        /// Whole seconds since 1970-01-01 00:00 UTC. A local time is converted; an unspecified kind is taken as UTC,
        /// as in <see cref="ToUnixTimestampMilliseconds"/>.
        /// </summary>
        public static long ToUnixTimeSeconds(this DateTime dateTime)
        {
            DateTime utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return new DateTimeOffset(utc).ToUnixTimeSeconds();
        }
    }
}
