/*
 * Wraps one distributed job identifier as a non-nullable Guid for protobuf RPC.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Configuration;

[ProtoContract]
public class DistributedJobIdentifierDto
{
    public DistributedJobIdentifierDto() { }

    [ProtoMember(1)]
    public Guid DistributedJobId { get; set; }
}
