/*
 * Pairs a success message type, written as a camel-cased enum name, with a MessageTextDto that
 * holds the message.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public sealed class WebTaskResultConfigurationDto
{
    [JsonProperty("successMessageType")]
    [JsonConverter(typeof(StringEnumConverter), true)]
    public WebTaskSuccessMessageTypeDto SuccessMessageType { get; set; }

    [JsonProperty("successMessage")]
    public MessageTextDto SuccessMessage { get; set; }
}
