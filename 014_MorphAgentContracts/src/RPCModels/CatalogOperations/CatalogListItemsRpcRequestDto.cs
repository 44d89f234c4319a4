using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Names a catalog directory (list operations) or a catalog item (field, metric and state reads) in a space.
/// </summary>
[ProtoContract]
public class CatalogListItemsRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public MaterializedAssetDesignatorDto? MaterializedAssetDesignator { get; set; }
}
