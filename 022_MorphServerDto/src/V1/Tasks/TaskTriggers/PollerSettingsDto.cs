/*
 * Poller settings as JSON: the connector and the polling interval, either of which may be null.
 */
using Newtonsoft.Json;
using RunTimeLimitDto = Morph.Server.Dto.V1.Tasks.RunTimeLimit;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public class PollerSettingsDto
{
    [JsonProperty("connector")]
    public PollerConnectorDto? Connector { get; set; }

    [JsonProperty("pollingInterval")]
    public RunTimeLimitDto.TaskTimeSpanDto? PollingInterval { get; set; }
}
