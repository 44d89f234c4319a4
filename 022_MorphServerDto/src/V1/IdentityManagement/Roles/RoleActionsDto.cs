/*
 * Flags that tell whether a role may be deleted or renamed.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.Roles;

public class RoleActionsDto
{
    public bool CanDelete { get; set; }
    public bool CanRename { get; set; }
}
