/*
 * A role's permission settings, held as an array of RolePermissionDto.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.RolePermissionsConfiguration;

public class RolePermissionsConfigurationDto
{
    public RolePermissionDto[] Set { get; set; }
}
