/*
 * Protobuf request to read the stored data of a trigger instance, carrying an execution id and an
 * Etag Guid.
 */
using System;
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Triggers;

[ProtoContract]
public sealed class DataStoreRecallRequestDto
{
    [ProtoMember(1)]
    public string TriggerInstanceKey { get; set; }
    
    [ProtoMember(2)]
    public string TriggerExecutionId { get; set; }
    
    [ProtoMember(3)]
    public Guid Etag { get; set; }
}
