/*
 * The base for the schedule shapes: a type discriminator string and a text description that
 * defaults to empty.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.Schedules
{
    public class ScheduleBaseDto
    {
        /// <summary>
        /// This stays null unless a subtype constructor or caller sets it. The base class is not
        /// abstract, so an untyped instance can exist.
        /// </summary>
        [JsonProperty("scheduleType")]
        public string ScheduleType { get; set; }

        [JsonProperty("scheduleAsText")]
        public string ScheduleAsText { get; set; } = string.Empty;
    }
}
