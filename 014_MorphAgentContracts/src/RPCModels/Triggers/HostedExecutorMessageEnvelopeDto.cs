/*
 * Protobuf envelope tagging a hosted executor message with the executor's id.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Triggers;

[ProtoContract]
public sealed class HostedExecutorMessageEnvelopeDto
{
    [ProtoMember(1)]
    public string HostedExecutorId { get; set; }
    
    [ProtoMember(2)]
    public HostedExecutorMessageDto Payload { get; set; }
}
