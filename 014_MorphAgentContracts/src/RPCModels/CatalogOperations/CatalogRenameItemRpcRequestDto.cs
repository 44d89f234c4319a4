using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Renames a catalog item.
/// </summary>
[ProtoContract]
public class CatalogRenameItemRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public MaterializedAssetDesignatorDto? MaterializedAssetDesignator { get; set; }

    [ProtoMember(3)]
    public string? DesiredName { get; set; }

    [ProtoMember(4)]
    public OnCollision ConflictBehavior { get; set; }
}
