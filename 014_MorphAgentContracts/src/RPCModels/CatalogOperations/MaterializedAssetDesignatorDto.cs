using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Designates a catalog asset by Id or by Path (the Id wins when both are set), or the catalog root directory.
/// </summary>
[ProtoContract]
public partial class MaterializedAssetDesignatorDto
{
    [ProtoMember(1)]
    public Guid? Id { get; set; }

    [ProtoMember(2)]
    public string? Path { get; set; }

    [ProtoMember(3)]
    public bool IsCatalogRootDirectory { get; set; }

    public override string ToString() => IsCatalogRootDirectory ? "\\" : Id?.ToString() ?? Path ?? string.Empty;
}
