/*
 * Status of a poller trigger: the last execution, trigger and error times, the error message, and
 * a HasState flag.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class PollerStatusDto
{
    [JsonProperty("lastExecuted")]
    public DateTime? LastExecuted { get; set; }

    [JsonProperty("lastTriggered")]
    public DateTime? LastTriggered { get; set; }

    [JsonProperty("lastError")]
    public DateTime? LastError { get; set; }

    [JsonProperty("errorMessage")]
    public string? ErrorMessage { get; set; }

    [JsonProperty("hasState")]
    public bool HasState { get; set; }
}
