using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Moves a catalog item (TargetAssetPath) into a directory.
/// </summary>
[ProtoContract]
public class CatalogMoveItemRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public MaterializedAssetDesignatorDto? TargetAssetPath { get; set; }

    [ProtoMember(3)]
    public MaterializedAssetDesignatorDto? TargetDirectoryPath { get; set; }

    [ProtoMember(4)]
    public OnCollision ConflictBehavior { get; set; }
}
