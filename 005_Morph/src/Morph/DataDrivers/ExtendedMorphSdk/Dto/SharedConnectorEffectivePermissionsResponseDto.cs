/*
 * Response listing the permission names the caller holds and whether a write password is required.
 * A new instance has an empty list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public sealed class SharedConnectorEffectivePermissionsResponseDto
{
  public SharedConnectorEffectivePermissionsResponseDto()
  {
  }

  [DataMember(Name = "userEffectivePermissions")]
  public List<string> UserEffectivePermissions { get; set; } = new List<string>();

  [DataMember(Name = "isWritePasswordRequired")]
  public bool IsWritePasswordRequired { get; set; }
}
