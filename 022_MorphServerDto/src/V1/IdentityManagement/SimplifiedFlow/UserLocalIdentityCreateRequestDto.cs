/*
 * Has the same fields and limits as CreateLocalIdentityUserRequestDto: a user name of 1 to 256
 * characters, a password hash of 1 to 128, and notes of at most 500.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.SimplifiedFlow;

public class UserLocalIdentityCreateRequestDto
{
    [MinLength(1)]
    [MaxLength(256)]
    [Required]
    public string UserName { get; set; }
    [MinLength(1)]
    [MaxLength(128)]
    [Required]
    public string PasswordHash { get; set; }
    [MaxLength(500)]
    public string? Notes { get; set; }
}
