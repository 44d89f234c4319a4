using System;
using System.Globalization;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class ServerTimeDto
    {
        /// <summary>
        /// A public field rather than a property, with the time kept as an ISO 8601 string.
        /// </summary>
        [DataMember(Name = "serverTimeISO8601")]
        public string ServerTimeISO8601;

        /// <summary>
        /// The server time as local-clock ticks, the same scale as DateTimeOffset.Now.Ticks, so
        /// that a local time stamp can be subtracted from it.
        /// </summary>
        internal TimeSpan _serverTime =>
            new TimeSpan(DateTimeOffset.Parse(ServerTimeISO8601, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime().Ticks);
    }
}
