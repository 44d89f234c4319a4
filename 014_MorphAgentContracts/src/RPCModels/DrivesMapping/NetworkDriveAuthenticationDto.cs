/*
 * Credentials for a network drive: a NetworkDriveAuthenticationModeDto mode, then user and
 * password strings, sent as protobuf fields 1 to 3.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DrivesMapping;

[ProtoContract]
public sealed class NetworkDriveAuthenticationDto
{
    [ProtoMember(1)]
    public NetworkDriveAuthenticationModeDto Mode
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public string User
    {
        get;
        set;
    }

    [ProtoMember(3)]
    public string Password
    {
        get;
        set;
    }
}
