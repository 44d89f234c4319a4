/*
 * Describes a repeating schedule with an interval and a start and end time of day. Each time is
 * split into separate hour and minute integers. The constructor sets the inherited scheduleType
 * discriminator to this variant's name.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.Schedules
{
    public class ContinuousScheduleDto : ScheduleBaseDto
    {
        public ContinuousScheduleDto()
        {
            // ScheduleType keeps a public setter, so this name can still be overwritten after
            // construction.
            ScheduleType = "ContinuousSchedule";
        }

        [JsonProperty("interval")]
        public int Interval { get; set; }

        [JsonProperty("hourEnd")]
        public int HourEnd { get; set; }

        [JsonProperty("hourStart")]
        public int HourStart { get; set; }

        [JsonProperty("minuteEnd")]
        public int MinuteEnd { get; set; }

        [JsonProperty("minuteStart")]
        public int MinuteStart { get; set; }
    }
}
