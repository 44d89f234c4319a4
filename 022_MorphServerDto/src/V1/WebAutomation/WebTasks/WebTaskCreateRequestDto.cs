/*
 * Request body for creating a web task, checked through DataAnnotations attributes. Name must be
 * between 1 and 100 characters, and the nested objects carry the project path, parameter settings
 * and result configuration.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using Morph.Server.Dto.Validators;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public sealed class WebTaskCreateRequestDto
{
    /// <summary>
    /// Required already rejects null, empty and whitespace-only strings by default, and
    /// MinLength(1) repeats the empty check with the same message.
    /// </summary>
    [Required(ErrorMessage = "Name must be a non-empty string.")]
    [MinLength(1, ErrorMessage = "Name must be a non-empty string.")]
    [MaxLength(100, ErrorMessage = "Name length exceeded (more than 100 chars).")]
    public string Name { get; set; }

    [JsonProperty("description")]
    public MessageTextDto Description { get; set; }
		
    [JsonProperty("project")]
    public WebTaskUpdateProjectDto Project { get; set; }

    [JsonProperty("parameters")]
    public WebTaskUpdateParametersConfigurationDto Parameters { get; set; }
		
    [JsonProperty("resultConfiguration")]
    public WebTaskResultConfigurationDto ResultConfiguration { get; set; }
		
    /// <summary>
    /// Set to Developers when the JSON leaves out visibility. The true argument makes the converter
    /// write enum names camel-cased.
    /// </summary>
    [JsonProperty("visibility")]
    [JsonConverter(typeof(StringEnumConverter), true)]
    public WebTaskVisibilityDto Visibility { get; set; } = WebTaskVisibilityDto.Developers;
}
