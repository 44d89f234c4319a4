/*
 * JSON pair of an optional causality id and a 64-bit logical clock.
 */
using Newtonsoft.Json;
using Morph.Server.Dto;

namespace Morph.Server.Dto.V1;

public class CausalityDto
{
    [JsonProperty("causalityId")]
    public string? CausalityId { get; set; }

    [JsonProperty("logicalClock")]
    public long LogicalClock { get; set; }
}
