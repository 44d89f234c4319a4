/*
 * Outcome a trigger rule chooses: fire, not fire, or ignore; JSON carries the camelCase EnumMember
 * strings, not the numbers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TriggerActionDto
    {
        [EnumMember(Value = "fire")] Fire = 0,
        [EnumMember(Value = "notFire")] NotFire = 1,
        [EnumMember(Value = "ignore")] Ignore = 2
    }
}
