/*
 * Protobuf request to read one key from a named shared memory space, with a FailIfMissing flag.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public sealed class RecallRequestDto
{
    [ProtoMember(1)]
    public string SpaceName { get; set; }
    
    [ProtoMember(2)]
    public string Key { get; set; }
    
    [ProtoMember(3)]
    public bool FailIfMissing { get; set; }
}
