/*
 * Status code groups serialized as "200", "400" and "500"; Group400 is stored as 1 but written as
 * "400".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

[JsonConverter(typeof(StringEnumConverter))]
public enum HttpCodeGroupDto
{
    [EnumMember(Value = "200")] Group200 = 0,
    [EnumMember(Value = "400")] Group400 = 1,
    [EnumMember(Value = "500")] Group500 = 2
}
