/*
 * A user's server-wide permissions, which start as an empty array rather than null.
 */
using Morph.Server.Dto.V1.IdentityManagement.RolePermissionsConfiguration;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.UserPermissionsConfiguration;

public class UserPermissionsConfigurationDto
{
    public ServerWidePermissionDto[] ServerWide { get; set; } = [];
}
