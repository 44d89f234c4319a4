/*
 * One mapped network drive: its drive name and the UNC path of the resource behind it.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DrivesMapping;

[ProtoContract]
public sealed class SystemMappedNetworkDriveDto
{
    [ProtoMember(1)]
    public string? DriveName { get; set; }

    [ProtoMember(2)]
    public string? ResourceUnc { get; set; }
}
