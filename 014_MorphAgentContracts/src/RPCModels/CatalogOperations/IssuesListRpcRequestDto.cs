using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Lists the issues of a board; the flags choose active, archived and snoozed issues.
/// </summary>
[ProtoContract]
public class IssuesListRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public string? BoardCodeOrName { get; set; }

    [ProtoMember(3)]
    public bool IncludeActive { get; set; }

    [ProtoMember(4)]
    public bool IncludeArchived { get; set; }

    [ProtoMember(5)]
    public bool IncludeSnoozed { get; set; }

    [ProtoMember(6)]
    public string? InitiatorContextDescriptor { get; set; }
}
