/*
 * Protobuf request naming, by ComputationId, the run session to cancel.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public sealed class CancelRunSessionRequestDto
{
    [ProtoMember(1)]
    public string ComputationId { get; set; }
}
