/*
 * Trigger condition kinds, written and read in JSON as camelCase EnumMember strings through
 * StringEnumConverter, so renaming a C# member keeps the wire name, while changing a Value changes
 * the text produced.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TriggerConditionTypeDto
    {
        [EnumMember(Value = "responseStatusChanged")]
        ResponseStatusChanged = 0,

        [EnumMember(Value = "statusCodeChanged")]
        StatusCodeChanged = 1,

        [EnumMember(Value = "headerChanged")]
        HeaderChanged = 2,

        [EnumMember(Value = "bodyChanged")]
        BodyChanged = 3,

        [EnumMember(Value = "bodyStatusChanged")]
        BodyStatusChanged = 4,

        [EnumMember(Value = "jsonPathChanged")]
        JsonPathChanged = 5,

        [EnumMember(Value = "xmlPathChanged")]
        XmlPathChanged = 6,

        /// <summary>
        /// Unlike the others, its wire name has no "Changed" suffix: "textPresence".
        /// </summary>
        [EnumMember(Value = "textPresence")]
        TextPresence = 7,
    }
}
