/*
 * A schedule variant for a single moment. The moment is stored as a preformatted string rather
 * than as a DateTime.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.Schedules
{
    public sealed class OnceScheduleDto : ScheduleBaseDto
    {
        public OnceScheduleDto(DateTime dateTime)
        {
            // The invariant culture keeps digits and separators stable across machines. The format
            // stops at minutes, so 14:05:59 is stored as ...T14:05, with no seconds and no time
            // zone offset.
            Date = dateTime.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
            ScheduleType = "OnceSchedule";
        }

        [JsonProperty("date")]
        public string Date { get; set; }
    }
}
