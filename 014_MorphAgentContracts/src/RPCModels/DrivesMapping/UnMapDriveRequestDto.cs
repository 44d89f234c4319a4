/*
 * Request to unmap a drive, named by the single string in field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DrivesMapping;

[ProtoContract]
public sealed class UnMapDriveRequestDto
{
    [ProtoMember(1)]
    public string Drive
    {
        get;
        set;
    }
}
