using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// The value of one custom property of a new issue.
/// </summary>
[ProtoContract]
public class IssueCustomPropertyRpcDto
{
    [ProtoMember(1)]
    public string? Id { get; set; }

    [ProtoMember(2)]
    public IssueCustomPropertyTypeDto Type { get; set; }

    [ProtoMember(3)]
    public string? Value { get; set; }
}
