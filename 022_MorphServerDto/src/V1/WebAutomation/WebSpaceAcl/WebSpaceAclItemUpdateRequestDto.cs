/*
 * Carries the new role for a single ACL entry.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;

public class WebSpaceAclItemUpdateRequestDto
{
    public WebSpaceAclRoleDto Role { get; set; }
}
