/*
 * Protobuf request listing keys in a named space, filtered by KeyPrefix and paged by Offset and
 * MaxCount.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public sealed class ListRequestDto
{
    [ProtoMember(1)]
    public string SpaceName { get; set; }
    
    [ProtoMember(2)]
    public string KeyPrefix { get; set; }
    
    [ProtoMember(3)]
    public int Offset { get; set; }
    
    [ProtoMember(4)]
    public int MaxCount { get; set; }
}
