/*
 * Update request carrying server-wide permissions. If the JSON omits the field, the empty default
 * array remains.
 */
using Morph.Server.Dto.V1.IdentityManagement.RolePermissionsConfiguration;

namespace Morph.Server.Dto.V1.IdentityManagement.UserPermissionsConfiguration;

public class UserPermissionsConfigurationUpdateRequestDto
{
    public ServerWidePermissionDto[] ServerWide { get; set; } = [];
}
