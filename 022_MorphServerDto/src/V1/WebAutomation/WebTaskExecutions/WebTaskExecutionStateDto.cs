/*
 * Serializes a state as its type tag, read from Data, plus the data itself; Data must be set
 * before Type is read.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.WebAutomation.WebTaskExecutions;

public sealed class WebTaskExecutionStateDto
{
    [JsonProperty("type")]
    public string Type => Data.Type;

    [JsonProperty("data")]
    public WebTaskExecutionStateDataDto Data { get; set; } = null!;
}
