/*
 * Reports the current UTC time as ISO 8601 text, the local time zone's display name, and the local
 * UTC offset in minutes.
 */
using Morph.CSContracts.Util;
using System;

namespace Morph.Server.BusinessLogic.Services
{
	public class ServerTimeProvider : IServerTimeProvider
    {

        private DateTime _cacheExpiresAt = DateTime.MinValue;
        private readonly TimeSpan _timeZoneCacheTtl = TimeSpan.FromMinutes(15);

        /// <summary>
        /// Clears the framework's cached zone data at most once per 15 minutes, so a change to the
        /// host time zone shows up in TimeZoneInfo.Local within that window.
        /// </summary>
        private TimeZoneInfo GetOrResetCachedTimeZoneInfo()
        {
            if (DateTime.UtcNow >= _cacheExpiresAt)
            {
                TimeZoneInfo.ClearCachedData();
                _cacheExpiresAt = DateTime.UtcNow.Add(_timeZoneCacheTtl);
            }

            return TimeZoneInfo.Local;
        }


        public string GetServerTimeISO8601()
        {
            return $"{DateTimeUtil.ToISO8601Date(DateTime.UtcNow)}";
        }

        public string GetServerTimezoneName()
        {


            return GetOrResetCachedTimeZoneInfo().DisplayName;
        }

        /// <summary>
        /// The sign is inverted: a zone at UTC+02:00 gives -120 and one at UTC-05:00 gives 300.
        /// </summary>
        public int GetServerUtcOffset()
        {
            return -(int)DateTimeOffset.Now.Offset.TotalMinutes;
        }
    }
}
