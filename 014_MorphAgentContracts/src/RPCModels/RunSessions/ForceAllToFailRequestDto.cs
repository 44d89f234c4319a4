/*
 * Protobuf request carrying one reason text and no session identifier.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public sealed class ForceAllToFailRequestDto
{
    [ProtoMember(1)]
    public string Reason { get; set; }
}
