using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// One catalog item (not a directory) of a listed directory. Type is the item type's display text,
/// ParameterNames the comma-separated parameter names.
/// </summary>
[ProtoContract]
public class CatalogItemDto
{
    [ProtoMember(1)]
    public string? FullPath { get; set; }

    [ProtoMember(2)]
    public string? ParentDirectoryPath { get; set; }

    [ProtoMember(3)]
    public string? DisplayName { get; set; }

    [ProtoMember(4)]
    public string? Type { get; set; }

    [ProtoMember(5)]
    public DateTime? UpdatedUtc { get; set; }

    [ProtoMember(6)]
    public string? Definition { get; set; }

    [ProtoMember(7)]
    public string? ParameterNames { get; set; }

    [ProtoMember(8)]
    public string? Connector { get; set; }

    [ProtoMember(9)]
    public string? ShortDescription { get; set; }

    [ProtoMember(10)]
    public string? LongDescription { get; set; }
}
