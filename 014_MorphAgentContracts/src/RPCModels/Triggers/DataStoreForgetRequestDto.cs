/*
 * Protobuf request to forget the data stored for a trigger instance and execution id.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Triggers;

[ProtoContract]
public sealed class DataStoreForgetRequestDto
{
    [ProtoMember(1)]
    public string TriggerInstanceKey { get; set; }
    
    [ProtoMember(2)]
    public string TriggerExecutionId { get; set; }
}
