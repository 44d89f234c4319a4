/*
 * Reply to a drive mapping request: a success flag in field 1 and error text in field 2.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DrivesMapping;


[ProtoContract]
public sealed class MapDriveResultDto
{
    [ProtoMember(1)]
    public bool Success
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public string ErrorText
    {
        get;
        set;
    }
}
