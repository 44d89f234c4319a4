/*
 * Names the connector in poller settings; the name may be null.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public class PollerConnectorDto
{
    /// <summary>
    ///     Connector's name
    /// </summary>
    [JsonProperty("name")]
    public string? Name { get; set; }
}
