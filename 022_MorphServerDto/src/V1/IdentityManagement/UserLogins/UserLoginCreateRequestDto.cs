/*
 * Adds a login from a provider id and a fully qualified name, each 1 to 256 characters, with
 * optional notes of at most 2000.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.UserLogins;

public class UserLoginCreateRequestDto
{
    [MinLength(1)]
    [MaxLength(256)]
    [Required]
    public string IdPId { get; set; }
    [MinLength(1)]
    [MaxLength(256)]
    [Required]
    public string FullyQualifiedName { get; set; }
    [MaxLength(2000)]
    public string? Notes { get; set; }
}
