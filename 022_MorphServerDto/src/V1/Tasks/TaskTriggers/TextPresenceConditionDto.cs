/*
 * Whether checked text must be present or absent, serialized as "present" or "notPresent".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TextPresenceConditionDto
    {
        [EnumMember(Value = "present")] Present = 0,
        [EnumMember(Value = "notPresent")] NotPresent = 1
    }
}
