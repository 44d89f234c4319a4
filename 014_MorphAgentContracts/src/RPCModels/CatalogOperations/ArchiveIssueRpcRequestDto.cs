/*
 * Carries the parameters for archiving one issue over protobuf RPC: the space, the board code or
 * name, the issue id and the initiator context, any of which may be null.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

[ProtoContract]
public class ArchiveIssueRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public string? BoardCodeOrName { get; set; }

    [ProtoMember(3)]
    public string? IssueId { get; set; }

    [ProtoMember(4)]
    public string? InitiatorContextDescriptor { get; set; }
}
