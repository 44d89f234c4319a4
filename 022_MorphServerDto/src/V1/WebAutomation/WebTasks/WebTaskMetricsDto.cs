/*
 * Two optional counters, for the last 24 hours and the last 30 days.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public class WebTaskMetricsDto
{
    [JsonProperty("last24H")]
    public long? Last24H { get; set; }
    
    [JsonProperty("last30D")]
    public long? Last30D { get; set; }
}
