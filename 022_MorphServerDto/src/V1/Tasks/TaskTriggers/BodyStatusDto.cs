/*
 * Body emptiness states for task triggers, written in JSON as "empty" or "notEmpty".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

[JsonConverter(typeof(StringEnumConverter))]
public enum BodyStatusDto
{
    [EnumMember(Value = "empty")] Empty = 0,
    [EnumMember(Value = "notEmpty")] NotEmpty = 1
}
