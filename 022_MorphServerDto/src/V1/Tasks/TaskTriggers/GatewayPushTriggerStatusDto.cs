/*
 * Status of a gateway push trigger: times of the last trigger and the last error, with the error
 * message.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class GatewayPushTriggerStatusDto
{
    [JsonProperty("lastTriggered")]
    public DateTime? LastTriggered { get; set; }

    [JsonProperty("lastError")]
    public DateTime? LastError { get; set; }

    [JsonProperty("errorMessage")]
    public string? ErrorMessage { get; set; }
}
