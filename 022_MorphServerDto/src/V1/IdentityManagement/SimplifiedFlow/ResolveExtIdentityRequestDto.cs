/*
 * Looks up an external identity in one provider, named by a required id of at most 50 characters,
 * using an optional lookup string.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.SimplifiedFlow;

public class ResolveExtIdentityRequestDto
{
    [Required]
    [MaxLength(50)]
    public string IdPId { get; set; }
    public string? Lookup { get; set; }
}
