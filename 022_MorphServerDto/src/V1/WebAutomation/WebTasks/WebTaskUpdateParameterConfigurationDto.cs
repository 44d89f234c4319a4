/*
 * Setting for one parameter: its name, a default value held as a string, and a binding source
 * written as its declared enum name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public class WebTaskUpdateParameterConfigurationDto
{
    [JsonProperty("name")]
    public string Name { get; set; }
    
    [JsonProperty("defaultValue")]
    public string DefaultValue { get; set; }

    [JsonProperty("bindingSourceType")]
    [JsonConverter(typeof(StringEnumConverter))]
    public WebTaskParameterBindingSourceTypeDto BindingSourceType { get; set; }
}
