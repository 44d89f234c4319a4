/*
 * Same shape as SharedConnectorsGetListResponseDto, except that values holds SharedConnectorV6Dto
 * entries, which add editorPolicy. Both lists start empty on a new instance.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class SharedConnectorsGetListV6ResponseDto
{
    public SharedConnectorsGetListV6ResponseDto()
    {
    }

    [DataMember(Name = "values")]
    public List<SharedConnectorV6Dto> Values { get; set; } = new();

    [DataMember(Name = "userEffectivePermissions")]
    public List<string> UserEffectivePermissions { get; set; } = new();

    [DataMember(Name = "isWritePasswordRequired")]
    public bool IsWritePasswordRequired { get; set; }
}
