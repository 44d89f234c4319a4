/*
 * Request to map a drive to a UNC resource, with the credentials nested as a
 * NetworkDriveAuthenticationDto in protobuf field 3.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DrivesMapping;


[ProtoContract]
public sealed class MapDriveRequestDto
{
    [ProtoMember(1)]
    public string Drive
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public string ResourceUnc
    {
        get;
        set;
    }

    [ProtoMember(3)]
    public NetworkDriveAuthenticationDto Authentication
    {
        get;
        set;
    }
}
