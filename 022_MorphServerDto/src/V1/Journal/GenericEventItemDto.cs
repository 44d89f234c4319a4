using System;
using Morph.Server.Dto.V1.Events;
using Morph.Server.Dto.V1.Projects;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
    /// <summary>
    /// Represents a single event stored at the journal.
    /// </summary>
    public abstract class GenericEventItemDto
    {
        /// <summary>
        /// Event Id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Event name.
        /// </summary>
        [JsonProperty("eventName")]
        public string EventName { get; set; }

        /// <summary>
        /// Exact time when the event occurred.
        /// </summary>
        [JsonProperty("eventTimestamp")]
        public DateTime EventTimestamp { get; set; }

        /// <summary>
        /// Space where the event has occurred.
        /// </summary>
        [JsonProperty("spaceName")]
        public string SpaceName { get; set; }

        /// <summary>
        /// Event details.
        /// </summary>
        [JsonProperty("eventSource")]
        public EventSourceDto EventSource { get; set; }

        /// <summary>
        /// Context if the action which triggered the event.
        /// </summary>
        [JsonProperty("initiatorContext")]
        public InitiatorContextDto InitiatorContextDto { get; set; }
        
        /// <summary>
        /// Project details (including repository details) for the given event.
        /// </summary>
        [JsonProperty("projectDetails")]
        public ProjectDetailsInfoDto ProjectDetails { get; set; }
    }
}
