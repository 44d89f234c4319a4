/*
 * A schedule variant holding one hour and minute plus a list of weekday strings. The constructor
 * sets its DailySchedule discriminator.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.Schedules
{
    public sealed class DailyScheduleDto : ScheduleBaseDto
    {
        public DailyScheduleDto()
        {
            ScheduleType = "DailySchedule";
        }

        [JsonProperty("hour")]
        public int Hour { get; set; }

        [JsonProperty("minute")]
        public int Minute { get; set; }

        /// <summary>
        /// The list starts empty rather than null, so an untouched instance serializes as [].
        /// </summary>
        [JsonProperty("daysOfWeek")]
        public List<string> DaysOfWeek { get; set; } = new List<string>();
    }
}
