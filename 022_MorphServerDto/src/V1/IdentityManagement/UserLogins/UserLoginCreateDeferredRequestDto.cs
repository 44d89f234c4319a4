/*
 * Like the plain login create request, but with a required deferred object id. Each of the three
 * ids must be 1 to 256 characters, and notes may be at most 2000.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.UserLogins;

public class UserLoginCreateDeferredRequestDto
{
    [MinLength(1)]
    [MaxLength(256)]
    [Required]
    public string IdPId { get; set; }
    [MinLength(1)]
    [MaxLength(256)]
    [Required]
    public string FullyQualifiedName { get; set; }
    [MinLength(1)]
    [MaxLength(256)]
    [Required]
    public string DeferredObjectId { get; set; }
    [MaxLength(2000)]
    public string? Notes { get; set; }
}
