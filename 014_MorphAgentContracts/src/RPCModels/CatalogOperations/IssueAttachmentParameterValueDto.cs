using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// One parameter value of an attached catalog asset or server task.
/// </summary>
[ProtoContract]
public class IssueAttachmentParameterValueDto
{
    [ProtoMember(1)]
    public string? Name { get; set; }

    [ProtoMember(2)]
    public AttachmentValueTypeDto ValueType { get; set; }

    [ProtoMember(3)]
    public string? ValueRawText { get; set; }
}
