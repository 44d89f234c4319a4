/*
 * Response listing the system's mapped network drives; Values starts as an empty list.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DrivesMapping;

[ProtoContract]
public sealed class QueryMappedDrivesResponseDto
{
    [ProtoMember(1)]
    public List<SystemMappedNetworkDriveDto> Values { get; set; } = [];
}
