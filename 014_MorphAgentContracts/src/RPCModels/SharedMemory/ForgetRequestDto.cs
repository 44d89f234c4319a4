/*
 * Protobuf request to remove one key from a named shared memory space, with a FailIfMissing flag.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public sealed class ForgetRequestDto
{
    [ProtoMember(1)]
    public string SpaceName { get; set; }
    
    [ProtoMember(2)]
    public string Key { get; set; }
    
    [ProtoMember(3)]
    public bool FailIfMissing { get; set; }
}
