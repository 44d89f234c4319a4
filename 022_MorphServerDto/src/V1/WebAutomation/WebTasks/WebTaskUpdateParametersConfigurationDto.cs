using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public class WebTaskUpdateParametersConfigurationDto {

    /// <summary>
    /// Display default parameter values in the web workflow page.
    /// </summary>
    [JsonProperty("showDefaultParameterValues")]
    public bool ShowDefaultParameterValues { get; set; }
    
    [JsonProperty("items")]
    public WebTaskUpdateParameterConfigurationDto[] Items { get; set; }
}
