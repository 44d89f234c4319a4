/*
 * Drive list reply of DriveInfoItemDto entries; the array starts empty, so a reply with no drives
 * deserializes as empty.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files;

[ProtoContract]
public sealed class GetDrivesResponseDto
{
    [ProtoMember(1)]
    public DriveInfoItemDto[] Drives
    {
        get;
        set;
    } = System.Array.Empty<DriveInfoItemDto>();
}
