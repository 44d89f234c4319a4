using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Moves a catalog directory into another directory.
/// </summary>
[ProtoContract]
public class CatalogMoveDirectoryRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public MaterializedAssetDesignatorDto? DirectoryPath { get; set; }

    [ProtoMember(3)]
    public MaterializedAssetDesignatorDto? TargetDirectoryPath { get; set; }

    [ProtoMember(4)]
    public bool FailIfExist { get; set; }
}
