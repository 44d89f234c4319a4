/*
 * A monthly schedule holding a time of day plus three selection lists: weekday strings, day
 * numbers and week numbers. ScheduleBy is a plain string that the code does not check against
 * those lists. All three lists default to empty, so none of them serializes as null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.Schedules
{
    public class MonthlyScheduleDto : ScheduleBaseDto
    {
        public MonthlyScheduleDto()
        {
            ScheduleType = "MonthlySchedule";
        }

        [JsonProperty("hour")]
        public int Hour { get; set; }

        [JsonProperty("minute")]
        public int Minute { get; set; }

        /// <summary>
        /// This property has no default and stays null until it is assigned.
        /// </summary>
        [JsonProperty("scheduleBy")]
        public string ScheduleBy { get; set; }

        [JsonProperty("daysOfWeek")]
        public List<string> DaysOfWeek { get; set; } = new List<string>();

        /// <summary>
        /// An empty array by default, written as [] in the JSON.
        /// </summary>
        [JsonProperty("daysOfMonth")]
        public int[] DaysOfMonth { get; set; } = new int[0];

        [JsonProperty("weeks")]
        public int[] Weeks { get; set; } = new int[0];
    }
}
