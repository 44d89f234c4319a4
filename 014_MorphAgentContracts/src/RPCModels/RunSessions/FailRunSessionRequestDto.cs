/*
 * Protobuf request that fails the run session with the given ComputationId and carries a text
 * reason.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public sealed class FailRunSessionRequestDto
{
    [ProtoMember(1)]
    public string ComputationId { get; set; }
    
    [ProtoMember(2)]
    public string Reason { get; set; }
}
