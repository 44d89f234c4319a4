using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Creates a directory named DesiredName in the designated directory, or renames the designated directory.
/// </summary>
[ProtoContract]
public class CatalogCreateRenameDirectoryRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public MaterializedAssetDesignatorDto? MaterializedAssetDesignator { get; set; }

    [ProtoMember(3)]
    public string? DesiredName { get; set; }

    [ProtoMember(4)]
    public bool FailIfExists { get; set; }
}
