/*
 * Protobuf request storing a cell value under a key in a named space, with the overwrite behavior
 * given as a string.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public sealed class RememberValueRequestDto
{
    [ProtoMember(1)]
    public string SpaceName { get; set; }
    
    [ProtoMember(2)]
    public string Key { get; set; }
    
    [ProtoMember(3)]
    public SharedMemoryCellDto Value { get; set; }
    
    [ProtoMember(4)]
    public string OverwriteBehavior { get; set; }
}
