/*
 * Clone options, with the schedule flag sent under the JSON name includeSchedule.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks;

public class TaskCloneRequestDto
{
    [JsonProperty("includeSchedule")]
    public bool IncludeSchedule { get; set; }
}
