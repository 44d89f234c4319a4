using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// One board of a space, with the number of its open issues.
/// </summary>
[ProtoContract]
public class BoardsItemDto
{
    [ProtoMember(1)]
    public Guid Id { get; set; }

    [ProtoMember(2)]
    public string? BoardCode { get; set; }

    [ProtoMember(3)]
    public string? DisplayName { get; set; }

    [ProtoMember(4)]
    public int ActiveIssuesCount { get; set; }
}
