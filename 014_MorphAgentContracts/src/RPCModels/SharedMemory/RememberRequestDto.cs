/*
 * Protobuf pairing of a space name with a remember request that carries the key, the value and the
 * overwrite behavior.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public sealed class RememberRequestDto
{
    [ProtoMember(1)]
    public string SpaceName { get; set; }
    
    [ProtoMember(2)]
    public ShareMemoryRememberRequestDto Request { get; set; }
}
