/*
 * Creates a local user from a user name of 1 to 256 characters and a password hash of 1 to 128,
 * with optional notes. Unlike the set-password request, the hash length here is not fixed.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.SimplifiedFlow;

public class CreateLocalIdentityUserRequestDto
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
