/*
 * Converts a role's permission set between the model and DTO forms, one permission at a time
 * through RolePermissionsDtoBuilder, keeping their order.
 */
using Morph.Server.Dto.V1.IdentityManagement.RolePermissionsConfiguration;
using Morph.Server.FSLogic.Models.UserPermissions;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Roles;

public static class RolePermissionsConfigurationDtoBuilder
{
    public static RolePermissionsConfigurationDto ToDto(SpaceRolePermissionsConfiguration model)
    {
        var dto = new RolePermissionsConfigurationDto
        {
            Set = model.Permissions.Select(RolePermissionsDtoBuilder.ToDto).ToArray(),
        };

        return dto;
    }

    public static SpaceRolePermissionsConfiguration ToModel(RolePermissionsConfigurationDto dto)
    {
        // A null DTO or a null Set both end in an empty array, so the result is a configuration
        // with zero permissions rather than an exception.
        var permissions = dto?.Set?.Select(RolePermissionsDtoBuilder.ToModel)?.ToArray();
        permissions ??= new SpaceRolePermission[0];

        return new SpaceRolePermissionsConfiguration(permissions);
    }
}
