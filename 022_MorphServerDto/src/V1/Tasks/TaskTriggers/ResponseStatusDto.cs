/*
 * Response presence states, written in JSON as "anyResponse" or "noResponse" through the string
 * enum converter.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

[JsonConverter(typeof(StringEnumConverter))]
public enum ResponseStatusDto
{
    [EnumMember(Value = "anyResponse")] AnyResponse = 0,
    [EnumMember(Value = "noResponse")] NoResponse = 1
}
