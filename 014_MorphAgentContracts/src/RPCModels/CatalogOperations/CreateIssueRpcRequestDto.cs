using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Creates an issue on a board. The assignee is given by AssigneeType with AssigneeName or AssigneeId.
/// </summary>
[ProtoContract]
public class CreateIssueRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public string? Title { get; set; }

    [ProtoMember(3)]
    public string? Description { get; set; }

    [ProtoMember(4)]
    public string? BoardCodeOrName { get; set; }

    [ProtoMember(5)]
    public string? IssueTypeId { get; set; }

    [ProtoMember(6)]
    public string? IssueStateId { get; set; }

    [ProtoMember(7)]
    public DateTime? DueDateLocal { get; set; }

    [ProtoMember(8)]
    public DateTime? AutoArchiveDate { get; set; }

    [ProtoMember(9)]
    public List<IssueAttachmentRpcDto> Attachments { get; set; } = new();

    [ProtoMember(10)]
    public string? IdempotencyKey { get; set; }

    [ProtoMember(11)]
    public List<IssueCustomPropertyRpcDto> CustomProperties { get; set; } = new();

    [ProtoMember(12)]
    public string? InitiatorContextDescriptor { get; set; }

    [ProtoMember(13)]
    public AssigneeTypeDto AssigneeType { get; set; }

    [ProtoMember(14)]
    public string? AssigneeName { get; set; }

    [ProtoMember(15)]
    public string? AssigneeId { get; set; }
}
