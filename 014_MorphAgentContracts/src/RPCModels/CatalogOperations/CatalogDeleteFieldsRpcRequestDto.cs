using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Deletes the named fields of a catalog item; an empty list deletes them all.
/// </summary>
[ProtoContract]
public class CatalogDeleteFieldsRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public MaterializedAssetDesignatorDto? MaterializedAssetDesignator { get; set; }

    [ProtoMember(3)]
    public string[] Fields { get; set; } = [];
}
