/*
 * Adds one ACL entry: a role and a required email of at least three characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;

public class WebSpaceAclItemAddRequestDto
{
    public WebSpaceAclRoleDto Role { get; set; }

    [Required]
    [MinLength(3)]
    public string Email { get; set; } = null!;
}
