/*
 * What to do when something is missing: ignore or fail, serialized as lowercase strings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

[JsonConverter(typeof(StringEnumConverter))]
public enum MissingBehaviorDto
{
    [EnumMember(Value = "ignore")] Ignore = 0,
    [EnumMember(Value = "fail")] Fail = 1
}
