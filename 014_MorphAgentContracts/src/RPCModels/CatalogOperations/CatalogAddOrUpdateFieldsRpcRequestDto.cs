using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Adds or updates fields of a catalog item. DescriptionColumn and IsOptionalColumn name the source columns;
/// without one, existing fields keep that value. DeleteNotMatchedFields removes the fields not listed.
/// </summary>
[ProtoContract]
public class CatalogAddOrUpdateFieldsRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public MaterializedAssetDesignatorDto? MaterializedAssetDesignator { get; set; }

    [ProtoMember(3)]
    public string? DescriptionColumn { get; set; }

    [ProtoMember(4)]
    public string? IsOptionalColumn { get; set; }

    [ProtoMember(5)]
    public bool DeleteNotMatchedFields { get; set; }

    [ProtoMember(6)]
    public List<(string Name, string Description, bool IsOptional)> Fields { get; set; } = new();
}
