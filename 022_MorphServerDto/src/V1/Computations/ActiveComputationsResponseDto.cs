/*
 * Wraps the list of active computations returned under the JSON key "values".
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Computations
{
#nullable enable
    [System.Diagnostics.CodeAnalysis.SuppressMessage(category: "ReSharper", checkId: "InconsistentNaming", Justification = "External JSON API")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage(category: "ReSharper", checkId: "ClassNeverInstantiated.Global")]
    [PublicAPI]
    public class ActiveComputationsResponseDto
    {
        [JsonProperty("values")]
        [PublicAPI]
        public ComputationDetailedItemDto[] Values { get; set; } = new ComputationDetailedItemDto[0];
    }
#nullable restore
}
