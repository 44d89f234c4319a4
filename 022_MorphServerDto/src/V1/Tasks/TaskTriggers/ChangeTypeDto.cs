/*
 * Trigger change kinds, serialized as camelCase EnumMember strings such as "toDifferent" instead
 * of the PascalCase member names.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChangeTypeDto
    {
        [EnumMember(Value = "toNone")] ToNone = 0,
        [EnumMember(Value = "toSome")] ToSome = 1,
        [EnumMember(Value = "toDifferent")] ToDifferent = 2
    }
}
