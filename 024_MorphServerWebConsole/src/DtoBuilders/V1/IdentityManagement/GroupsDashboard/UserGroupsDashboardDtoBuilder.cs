/*
 * Builds one page of the user groups dashboard. Each group entity becomes a list item, and the
 * caller's hasMore flag is passed through unchanged. For each item the provider definition is
 * looked up through the given resolver. UserGroupStateDtoBuilder splits the group state into the
 * state DTO and a signature-validity flag.
 */
using System;
using System.Linq;
using Morph.FSContracts;
using Morph.Server.Dto.V1.IdentityManagement.GroupsDashboard;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Groups;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.GroupsDashboard;

public static class UserGroupsDashboardDtoBuilder
{
  public static UserGroupsDashboardDto ToDto(
    UserGroupEntity[] userGroupEntities,
    bool hasMore,
    IIdPDefinitionResolver idPDefinitionResolver)
  {
    if (userGroupEntities == null)
      throw new ArgumentNullException(nameof (userGroupEntities));
    if (idPDefinitionResolver == null)
      throw new ArgumentNullException(nameof (idPDefinitionResolver));
    return new UserGroupsDashboardDto()
    {
      HasMore = hasMore,
      Values = (userGroupEntities.Select<UserGroupEntity, UserGroupsDashboardListItemDto>(x => UserGroupsDashboardDtoBuilder.ToItemDto(x, idPDefinitionResolver))).ToArray<UserGroupsDashboardListItemDto>()
    };
  }

  /// <summary>
  /// Repeats ToDto's null checks, so a null entry in the array throws ArgumentNullException naming
  /// userGroupEntity.
  /// </summary>
  private static UserGroupsDashboardListItemDto ToItemDto(
    UserGroupEntity userGroupEntity,
    IIdPDefinitionResolver idPDefinitionResolver)
  {
    if (userGroupEntity == null)
      throw new ArgumentNullException(nameof (userGroupEntity));
    if (idPDefinitionResolver == null)
      throw new ArgumentNullException(nameof (idPDefinitionResolver));
    // The state builder returns a pair. Its first part becomes UserGroupState and its second
    // becomes IsSignatureValid.
    var (data, isSignatureValid) = UserGroupStateDtoBuilder.ToDto(userGroupEntity.State);
    return new UserGroupsDashboardListItemDto()
    {
      GroupId = userGroupEntity.UserGroupId.AsString(),
      IdPDefinition = IdPDefinitionDtoBuilder.ToDto(idPDefinitionResolver.GetDefinitionOrFallbackValue(userGroupEntity.IdPId)),
      IsSignatureValid = isSignatureValid,
      UserGroupState = data,
      Notes = userGroupEntity.Notes.NoneAsEmptyString(),
      DisplayName = userGroupEntity.DisplayName
    };
  }
}
