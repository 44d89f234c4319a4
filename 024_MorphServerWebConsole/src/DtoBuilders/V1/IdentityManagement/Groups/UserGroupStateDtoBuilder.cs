using Morph.Server.FSLogic.Models;
using Morph.Server.Dto.V1.IdentityManagement;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Groups;

/// <summary>
/// Builds user group states DTO from the corresponding model. 
/// </summary>
public static class UserGroupStateDtoBuilder
{
  /// <summary>
  /// Builds user group state DTO from the user group state model. 
  /// </summary>
  public static (UserGroupStateDto, bool) ToDto(UserGroupValidatableState model) => model switch
  {
    UserGroupValidatableState.Illegal illegalStateModel => (ToIntDto(illegalStateModel.Item), false),
    UserGroupValidatableState.Verified verifiedStateModel => (ToIntDto(verifiedStateModel.Item), true),
    _ => throw new NotSupportedException()
  };

  /// <summary>
  /// Enabled is tested before Suspended, so a state with both set shows as Enabled; a state with
  /// neither throws NotSupportedException.
  /// </summary>
  private static UserGroupStateDto ToIntDto(UserGroupState userGroupState) => userGroupState switch
  {
    { IsEnabled: true } => UserGroupStateDto.Enabled,
    { IsSuspended: true } => UserGroupStateDto.Suspended,
    _ => throw new NotSupportedException()
  };
}
