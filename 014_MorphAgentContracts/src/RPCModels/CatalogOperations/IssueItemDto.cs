using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// One issue of a listed board.
/// </summary>
[ProtoContract]
public class IssueItemDto
{
    [ProtoMember(1)]
    public string? Slug { get; set; }

    [ProtoMember(2)]
    public string? Title { get; set; }

    [ProtoMember(3)]
    public string? Description { get; set; }

    [ProtoMember(4)]
    public string? BoardCodeOrName { get; set; }

    [ProtoMember(5)]
    public string? IssueStateLabel { get; set; }

    [ProtoMember(6)]
    public string? IssueTypeLabel { get; set; }

    [ProtoMember(7)]
    public string? IdempotencyKey { get; set; }

    [ProtoMember(8)]
    public DateTime? DueDateLocal { get; set; }

    [ProtoMember(9)]
    public string? AssigneeName { get; set; }

    [ProtoMember(10)]
    public DateTime? UpdatedUtc { get; set; }
}
