/*
 * Sets a local password from a hash. The paired MinLength and MaxLength force the hash to be
 * exactly 64 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.InternalIdentity;

public class UserInternalIdentitySetPasswordRequestDto
{
    [MinLength(64)]
    [MaxLength(64)]
    [Required]
    public string PasswordHash { get; set; }
}
