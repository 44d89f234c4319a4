/*
 * Lists the attachment states an email poller can use, and serializes them to JSON as the
 * EnumMember strings such as "nonImage" rather than as numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AttachmentStateDto
    {
        [EnumMember(Value = "any")] Any,
        [EnumMember(Value = "nonImage")] NonImage,
        [EnumMember(Value = "none")] None,
        [EnumMember(Value = "noneOrImages")] NoneOrImages
    }
}
