/*
 * Protobuf reply carrying one count as a 64-bit integer.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public sealed class ForgetResponseDto
{
    [ProtoMember(1)]
    public long Count { get; set; }
}
