using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// One field (metadata column) of a catalog item.
/// </summary>
[ProtoContract]
public class CatalogFieldDto
{
    [ProtoMember(1)]
    public string? Name { get; set; }

    [ProtoMember(2)]
    public string? Description { get; set; }

    [ProtoMember(3)]
    public bool IsOptional { get; set; }

    [ProtoMember(4)]
    public string? DataType { get; set; }

    [ProtoMember(5)]
    public string? DataRole { get; set; }
}
