/*
 * Resolves a group by provider id and fully qualified name. Both are required, and each must be 1
 * to 256 characters long.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.GroupsResolve;

public class UserGroupResolveRequestDto
{
    [MinLength(1)]
    [MaxLength(256)]
    [Required]
    public string IdPId { get; set; }
    [MinLength(1)]
    [MaxLength(256)]
    [Required]
    public string FullyQualifiedName { get; set; }
}
