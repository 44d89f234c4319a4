using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// The current value of a metric item: the number, its formatted text and the zone (meaning) it falls in.
/// </summary>
[ProtoContract]
public class CatalogMetricValueDto
{
    [ProtoMember(1)]
    public string? EntityDisplayName { get; set; }

    [ProtoMember(2)]
    public decimal? MainValue { get; set; }

    [ProtoMember(3)]
    public string? MainValueText { get; set; }

    [ProtoMember(4)]
    public string? Zone { get; set; }
}
