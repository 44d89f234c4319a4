/*
 * Sync error of type GatewayWebTaskValidation that names the failing field. The base class stores
 * the type and messages before FieldName is set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public sealed class WebTaskValidationErrorDto : WebTaskSyncErrorDto
{
    [JsonProperty("fieldName")]
    public string FieldName { get; }

    public WebTaskValidationErrorDto(string fieldName, string[] errorMessage) : base(WebTaskSyncErrorTypeDto.GatewayWebTaskValidation, errorMessage)
    {
        FieldName = fieldName;
    }
}
