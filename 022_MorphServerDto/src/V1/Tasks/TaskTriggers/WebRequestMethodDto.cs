/*
 * HTTP methods for a trigger's web request, written in JSON as lowercase names such as "get"
 * through StringEnumConverter, while the numeric values 0 to 8 follow the declared order.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

[JsonConverter(typeof(StringEnumConverter))]
public enum WebRequestMethodDto
{
    [EnumMember(Value = "get")] Get = 0,
    [EnumMember(Value = "head")] Head = 1,
    [EnumMember(Value = "post")] Post = 2,
    [EnumMember(Value = "put")] Put = 3,
    [EnumMember(Value = "delete")] Delete = 4,
    [EnumMember(Value = "connect")] Connect = 5,
    [EnumMember(Value = "options")] Options = 6,
    [EnumMember(Value = "trace")] Trace = 7,
    [EnumMember(Value = "patch")] Patch = 8
}
