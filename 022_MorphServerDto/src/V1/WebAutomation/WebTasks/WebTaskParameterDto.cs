/*
 * A project parameter item extended with a binding source. The binding source is written as its
 * declared enum name, without camel-casing. The constructor only passes the name and typed details
 * on to the base class.
 */
using Morph.Server.Dto.V1.Projects;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public class WebTaskParameterDto : MorphProjectParameterItemDto
{
    [JsonProperty("bindingSourceType")] 
    [JsonConverter(typeof(StringEnumConverter))]
    public WebTaskParameterBindingSourceTypeDto BindingSourceType { get; set; }

    public WebTaskParameterDto(string name, ProjectTypedParameterDetailsDto taskTypedParameterDetailsDto) : base(name, taskTypedParameterDetailsDto)
    {
        
    }
}
