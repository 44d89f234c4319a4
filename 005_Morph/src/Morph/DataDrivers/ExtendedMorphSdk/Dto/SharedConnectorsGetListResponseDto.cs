/*
 * List response that pairs SharedConnectorDto entries with the caller's permission names and the
 * write-password flag. These are the same two members as in
 * SharedConnectorEffectivePermissionsResponseDto, and new instances hold empty lists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class SharedConnectorsGetListResponseDto
{
    public SharedConnectorsGetListResponseDto()
    {
    }

    [DataMember(Name = "values")]
    public List<SharedConnectorDto> Values { get; set; } = new();

    [DataMember(Name = "userEffectivePermissions")]
    public List<string> UserEffectivePermissions { get; set; } = new();

    [DataMember(Name = "isWritePasswordRequired")]
    public bool IsWritePasswordRequired { get; set; }
}
