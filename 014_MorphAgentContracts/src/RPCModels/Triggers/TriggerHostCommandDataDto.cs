/*
 * Protobuf envelope pairing a trigger host command with a CommandId string.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Triggers;

[ProtoContract]
public class TriggerHostCommandDataDto
{
    [ProtoMember(1)]
    public TriggerHostCommandDto Command { get; set; }
    
    [ProtoMember(2)]
    public string CommandId { get; set; }
}
