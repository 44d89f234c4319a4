/*
 * Protobuf request to increment a key in a named shared memory space by a cell value, with
 * missing-key behavior given as a string. SharedMemoryNumberDto wraps a nullable decimal.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public sealed class IncrementRequestDto
{
    [ProtoMember(1)]
    public string SpaceName { get; set; }
    
    [ProtoMember(2)]
    public string Key { get; set; }
    
    [ProtoMember(3)]
    public SharedMemoryCellDto Value { get; set; }
    
    [ProtoMember(4)]
    public string MissingKeyBehavior { get; set; }
}

[ProtoContract]
public class SharedMemoryNumberDto
{
    [ProtoMember(1)]
    public decimal? Value { get; set; }
}
