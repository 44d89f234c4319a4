/*
 * Describes one running computation for JSON exchange. It records the computation's id, start
 * time, space, project details, state, status text, initiator context and event source. The
 * project details and initiator context come from the Projects and Events DTO namespaces. Each
 * property maps to a fixed camelCase JSON key.
 */
using JetBrains.Annotations;
using Morph.Server.Dto.V1.Events;
using Morph.Server.Dto.V1.Projects;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Computations
{
#nullable enable
    [System.Diagnostics.CodeAnalysis.SuppressMessage(category: "ReSharper", checkId: "InconsistentNaming", Justification = "External JSON API")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage(category: "ReSharper", checkId: "ClassNeverInstantiated.Global")]
    [PublicAPI]
    public sealed class ComputationDetailedItemDto
    {
        [JsonProperty("computationId")]
        [PublicAPI]
        public string ComputationId { get; set; } = null!;
        [JsonProperty("startTimestamp")]
        [PublicAPI]
        public System.DateTime StartTimestamp { get; set; }
        [JsonProperty("spaceName")]
        [PublicAPI]
        public string? SpaceName { get; set; }
        [JsonProperty("projectDetails")]
        [PublicAPI]
        public ProjectDetailsInfoDto? ProjectDetails { get; set; } = null!;
        [JsonProperty("state")]
        [PublicAPI]
        public ComputationStateDto State { get; set; }
        [JsonProperty("statusText")]
        [PublicAPI]
        public string? StatusText { get; set; } = null!;
        [JsonProperty("initiatorContext")]
        [PublicAPI]
        public InitiatorContextDto? InitiatorContext { get; set; } = null!;
        [JsonProperty("eventSource")]
        [PublicAPI]
        public EventSourceDto EventSource { get; set; }
    }
#nullable restore
}
