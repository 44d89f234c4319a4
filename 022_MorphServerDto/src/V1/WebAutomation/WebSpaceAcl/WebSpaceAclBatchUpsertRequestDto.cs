/*
 * Upserts ACL entries for at least one email, all sharing one Role.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;

public class WebSpaceAclBatchUpsertRequestDto
{
    [MinLength(1)]
    public string[] Email { get; set; } = null!;

    public WebSpaceAclRoleDto Role { get; set; }
}
