/*
 * Wraps a list of roles in a Values array.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.Roles;

public class RolesListDto
{
    public RoleDto[] Values { get; set; }    
}
