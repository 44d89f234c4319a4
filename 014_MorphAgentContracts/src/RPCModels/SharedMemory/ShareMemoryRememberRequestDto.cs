/*
 * Protobuf key, cell value and overwrite-behavior string, carried inside RememberRequestDto
 * together with a space name.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public class ShareMemoryRememberRequestDto
{
    [ProtoMember(1)]
    public string Key { get; set; }
    
    [ProtoMember(2)]
    public SharedMemoryCellDto Value { get; set; }
    
    [ProtoMember(3)]
    public string OverwriteBehavior { get; set; }
}
