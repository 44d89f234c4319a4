/*
 * Wraps a web task's full public URL under the fullUrl key.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public sealed class WebTaskPublicUrlDto
{
    [JsonProperty("fullUrl")]
    public string FullUrl { get; set; }
}
