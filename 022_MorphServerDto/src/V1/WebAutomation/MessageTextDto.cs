/*
 * A piece of text with a type: Content plus a Type enum that is written to JSON as a camel-cased
 * name rather than a number.
 */
using Morph.Server.Dto.Validators;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.WebAutomation;

public sealed class MessageTextDto
{
    [JsonProperty("type")] 
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public MessageTextTypeDto Type { get; set; }
		
    [JsonProperty("content")]
    public string Content { get; set; }
}
