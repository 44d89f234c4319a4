using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// One attachment of a new issue: a catalog asset (Id or Path), a file or folder (Path), a web link (Url, Text)
/// or a server task (Id), with the parameter values of an asset or task.
/// </summary>
[ProtoContract]
public class IssueAttachmentRpcDto
{
    [ProtoMember(1)]
    public IssueAttachmentTypeDto Type { get; set; }

    [ProtoMember(2)]
    public Guid? Id { get; set; }

    [ProtoMember(3)]
    public string? Path { get; set; }

    [ProtoMember(4)]
    public string? Url { get; set; }

    [ProtoMember(5)]
    public string? Text { get; set; }

    [ProtoMember(6)]
    public List<IssueAttachmentParameterValueDto> ParameterValues { get; set; } = new();
}
