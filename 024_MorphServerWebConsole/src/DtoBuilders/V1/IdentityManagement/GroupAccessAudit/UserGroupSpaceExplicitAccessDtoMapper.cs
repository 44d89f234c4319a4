/*
 * Turns a user group's explicit space access audit into its DTO, with one entry per space listing
 * the roles granted there. MapItem builds each entry, and RoleRefMapper builds each role reference
 * from the space name and the role entity.
 */
using System;
using System.Linq;
using Morph.Server.Dto.V1.IdentityManagement;
using Morph.Server.Dto.V1.IdentityManagement.GroupAccessAudit;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.GroupAccessAudit;

public static class UserGroupSpaceExplicitAccessDtoMapper
{
  public static UserGroupAccessAuditResultDto ToDto(
    UserGroupSpaceExplicitAccess userSpaceExplicitAccess)
  {
    if (userSpaceExplicitAccess == null)
      throw new ArgumentNullException(nameof (userSpaceExplicitAccess));
    return new UserGroupAccessAuditResultDto()
    {
      ExplicitSpaceAccess = userSpaceExplicitAccess.items.Select<SpaceExplicitAccessItem, SpaceAccessItemDto>(new Func<SpaceExplicitAccessItem, SpaceAccessItemDto>(UserGroupSpaceExplicitAccessDtoMapper.MapItem)).ToArray<SpaceAccessItemDto>()
    };
  }

  /// <summary>
  /// The entry's space name is passed to RoleRefMapper with every role in that entry.
  /// </summary>
  private static SpaceAccessItemDto MapItem(SpaceExplicitAccessItem item)
  {
    return new SpaceAccessItemDto()
    {
      SpaceName = item.spaceName,
      RoleRefs = item.roles.Select<RoleEntity, RoleRefDto>(x => RoleRefMapper.ToDto(item.spaceName, x)).ToArray<RoleRefDto>()
    };
  }
}
