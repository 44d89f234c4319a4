/*
 * Refers to a web task by its id and name. The only constructor takes both values, so Json.NET
 * fills them through its parameters when reading.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation;

public sealed class WebTaskRefDto {
	
    [JsonProperty("webTaskId")]
    public string WebTaskId { get; set; }

    [JsonProperty("webTaskName")]
    public string WebTaskName { get; set; }

    public WebTaskRefDto(string webTaskId, string webTaskName) {
        WebTaskId = webTaskId;
        WebTaskName = webTaskName;
    }
}
