/*
 * Whether a trigger's URL comes from a connector or is given in full, serialized as "connector" or
 * "fullUrl".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UrlModeDto
    {
        [EnumMember(Value = "connector")] Connector = 0,
        [EnumMember(Value = "fullUrl")] FullUrl = 1
    }
}
