/*
 * Builds an audit result DTO from a user's explicit space access. Each space item becomes a space
 * access item that holds the space name and that space's mapped roles. RoleRefMapper converts each
 * role together with the space name of the item it belongs to.
 */
using Dtos = Morph.Server.Dto.V1.IdentityManagement;
using Model = Morph.Server.FSLogic.Models.UsersManagementModels;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UserAccessAudit;

public static class UserSpaceExplicitAccessDtoMapper
{
    public static Dtos.UserAccessAudit.UserAccessAuditResultDto ToDto(Model.UserSpaceExplicitAccess userSpaceExplicitAccess)
    {
        if (userSpaceExplicitAccess is null)
        {
            throw new ArgumentNullException(nameof(userSpaceExplicitAccess));
        }

        return new Dtos.UserAccessAudit.UserAccessAuditResultDto
        {
            ExplicitSpaceAccess = userSpaceExplicitAccess.items
                .Select(MapItem)
                .ToArray()
        };
    }

    private static Dtos.SpaceAccessItemDto MapItem(Model.SpaceExplicitAccessItem item)
    {
        return new Dtos.SpaceAccessItemDto
        {
            SpaceName = item.spaceName,
            RoleRefs = item.roles.Select(x => RoleRefMapper.ToDto(item.spaceName, x)).ToArray()
        };
    }
}
