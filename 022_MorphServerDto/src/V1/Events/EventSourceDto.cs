/*
 * Describes an event source under short JSON names; ItemType, written as "t", is left out of the
 * JSON when it is null.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Events
{
    public sealed class EventSourceDto
    {
        [JsonProperty("st")]
        public string SourceType { get; set; }

        [JsonProperty("sd")]
        public string SourceDetail { get; set; }

        [JsonProperty("t", NullValueHandling = NullValueHandling.Ignore)]
        public string ItemType { get; set; }
    }
}
