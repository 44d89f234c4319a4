/*
 * Request body holding a single optional siteUrl JSON value.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public class InitializeAuthorizationRequestDto
{
    [JsonProperty("siteUrl")]
    public string? SiteUrl { get; set; }
}
