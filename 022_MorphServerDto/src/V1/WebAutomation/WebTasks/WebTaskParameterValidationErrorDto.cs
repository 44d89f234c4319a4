/*
 * Sync error of type GatewayParameterValidation that names the parameter which failed. Json.NET
 * fills its get-only properties through the constructor parameters when reading.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public sealed class WebTaskParameterValidationErrorDto : WebTaskSyncErrorDto
{
    [JsonProperty("parameterName")]
    public string ParameterName { get; }

    public  WebTaskParameterValidationErrorDto(string parameterName, string[] errorMessages) : base (WebTaskSyncErrorTypeDto.GatewayParameterValidation, errorMessages)
    {
        this.ParameterName = parameterName;
    }
}
