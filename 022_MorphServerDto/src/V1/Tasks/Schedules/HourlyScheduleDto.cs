/*
 * A schedule variant with only a minute value. The constructor sets its HourlySchedule
 * discriminator.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.Schedules
{
    public sealed class HourlyScheduleDto : ScheduleBaseDto
    {
        public HourlyScheduleDto()
        {
            ScheduleType = "HourlySchedule";
        }

        [JsonProperty("minute")]
        public int Minute { get; set; }
    }
}
