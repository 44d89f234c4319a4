using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Sets a metric item's value, or increments it by Value.
/// </summary>
[ProtoContract]
public class CatalogSetMetricValueRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public MaterializedAssetDesignatorDto? MaterializedAssetDesignator { get; set; }

    [ProtoMember(3)]
    public decimal? Value { get; set; }
}
