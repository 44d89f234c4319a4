/*
 * Status of a listener trigger: when it last fired, when it last failed, and the error text.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class ListenerStatusDto
{
    [JsonProperty("lastTriggered")]
    public DateTime? LastTriggered { get; set; }

    [JsonProperty("lastError")]
    public DateTime? LastError { get; set; }

    [JsonProperty("errorMessage")]
    public string? ErrorMessage { get; set; }
}
