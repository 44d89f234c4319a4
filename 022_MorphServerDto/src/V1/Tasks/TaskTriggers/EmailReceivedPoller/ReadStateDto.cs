/*
 * Gives a message's read state, and JSON carries it as the EnumMember strings "unread" and "read"
 * rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ReadStateDto
    {
        [EnumMember(Value = "unread")] Unread,
        [EnumMember(Value = "read")] Read
    }
}
