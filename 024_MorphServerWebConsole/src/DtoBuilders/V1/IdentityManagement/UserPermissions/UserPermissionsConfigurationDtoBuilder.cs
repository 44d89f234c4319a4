/*
 * Converts user permission configurations between the model and DTOs. Outgoing, ToDto maps each
 * server-wide permission through ToEnumDto. Incoming, ToServerWide maps a DTO array back through
 * ToEnum. Both enum switches cover only ServerAdminViaWeb, so any other value throws
 * NotSupportedException in either direction.
 */
using Dtos = Morph.Server.Dto.V1.IdentityManagement.UserPermissionsConfiguration;
using Model = Morph.Server.FSLogic.Models.UserPermissions;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UserPermissions;

public class UserPermissionsConfigurationDtoBuilder
{
    /// <summary>
    /// A null model throws here. The users dashboard builder calls this for every account, so one
    /// account with a null configuration aborts that dashboard response.
    /// </summary>
    public static Dtos.UserPermissionsConfigurationDto ToDto(Model.UserPermissionConfiguration model)
    {
        if (model is null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        return new Dtos.UserPermissionsConfigurationDto
        {
            ServerWide = model.ServerWidePermissions.Select(ToEnumDto).ToArray()
        };
    }

    /// <summary>
    /// ServerAdminViaWeb (the one server-wide permission) is the only permission mapped in either
    /// direction; adding a permission needs a case in both ToEnumDto and ToEnum or conversion throws.
    /// </summary>
    public static Dtos.ServerWidePermissionDto ToEnumDto(Model.ServerWideUserPermission permission)
    {
        return permission switch
        {
            Model.ServerWideUserPermission.ServerAdminViaWeb => Dtos.ServerWidePermissionDto.ServerAdminViaWeb,
            _ => throw new NotSupportedException(),
        };
    }

    public static Model.ServerWideUserPermission ToEnum(Dtos.ServerWidePermissionDto permission)
    {
        return permission switch
        {
            Dtos.ServerWidePermissionDto.ServerAdminViaWeb => Model.ServerWideUserPermission.ServerAdminViaWeb,
            _ => throw new NotSupportedException(),
        };
    }

    /// <summary>
    /// A null array is treated as no permissions and gives an empty array, unlike ToDto, which
    /// throws on null input. An unsupported value anywhere in the array throws, and then no partial
    /// result is returned.
    /// </summary>
    public static Model.ServerWideUserPermission[] ToServerWide(Dtos.ServerWidePermissionDto[] dto)
    {
        if (dto is null)
        {
            return Array.Empty<Model.ServerWideUserPermission>();
        }
        return dto.Select(ToEnum).ToArray();
    }
}
