/*
 * Answers a start request with the computation id.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public class RunSessionStartResponseDto
{
    [ProtoMember(1)]
    public string ComputationId { get; set; } = null!;
}
