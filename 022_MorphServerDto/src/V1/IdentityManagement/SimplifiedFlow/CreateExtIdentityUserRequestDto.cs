/*
 * Creates a user backed by an external identity. The provider id is at most 50 characters; the
 * principal name and object id are required and at most 256; the user name and notes are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.SimplifiedFlow;

public class CreateExtIdentityUserRequestDto
{
    [Required]
    [MaxLength(50)]
    public string IdpId { get; set; }

    [Required]
    [MaxLength(256)]
    public string UserPrincipalName { get; set; }

    [Required]
    [MaxLength(256)]
    public string UserObjectId { get; set; }

    [MaxLength(256)]
    public string? UserName { get; set; }

    [MaxLength(500)]
    public string? Notes { get; set; }
}
