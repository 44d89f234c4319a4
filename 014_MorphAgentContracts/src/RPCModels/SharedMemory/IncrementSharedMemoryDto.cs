/*
 * Protobuf increment of one key by a decimal amount, with a MissingKeyBehaviorDto and no space
 * name.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public sealed class IncrementSharedMemoryDto
{
    [ProtoMember(1)]
    public string Key { get; set; }
    
    [ProtoMember(2)]
    public decimal Value { get; set; }
    
    [ProtoMember(3)]
    public MissingKeyBehaviorDto MissingKeyBehavior { get; set; }
}
