/*
 * Protobuf pairing of a shared memory space name with a recall-list request for that space.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public sealed class RecallListRequestWrapperDto
{
    [ProtoMember(1)]
    public string SpaceName { get; set; }
    
    [ProtoMember(2)]
    public SharedMemoryRecallListRequestDto Request { get; set; }
}
