/*
 * Protobuf request storing a data string for a trigger instance and execution id.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Triggers;

[ProtoContract]
public sealed class DataStoreRememberRequestDto
{
    [ProtoMember(1)]
    public string TriggerInstanceKey { get; set; }
    
    [ProtoMember(2)]
    public string TriggerExecutionId { get; set; }
    
    [ProtoMember(3)]
    public string Data { get; set; }
}
