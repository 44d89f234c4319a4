/*
 * Describes who started an event: initiator type, subtype and detail, authentication type, role
 * and IP address, each under a short JSON name such as "it" or "ip".
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Events
{
    public sealed class InitiatorContextDto
    {
        [JsonProperty("it")]
        public string InitiatorType { get; set; }

        [JsonProperty("ist")]
        public string InitiatorSubType { get; set; }

        [JsonProperty("idt")]
        public string InitiatorDetail { get; set; }

        [JsonProperty("auth")]
        public string AuthenticationType { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("ip")]
        public string IP { get; set; }
    }
}
