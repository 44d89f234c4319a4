/*
 * Carries web task changes under camel-case JSON names: name, visibility, description, project,
 * parameters and result configuration, each nullable.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public sealed class WebTaskUpdateRequestDto
{
    [JsonProperty("name")]
    public string? Name { get; set; }

    [JsonProperty("visibility")]
    [JsonConverter(typeof(StringEnumConverter), true)]
    public WebTaskVisibilityDto? Visibility { get; set; }

    [JsonProperty("description")]
    public MessageTextDto? Description { get; set; }

    [JsonProperty("project")]
    public WebTaskUpdateProjectDto? Project { get; set; }

    [JsonProperty("parameters")]
    public WebTaskUpdateParametersConfigurationDto? Parameters { get; set; }

    [JsonProperty("resultConfiguration")]
    public WebTaskResultConfigurationDto? ResultConfiguration { get; set; }
}
