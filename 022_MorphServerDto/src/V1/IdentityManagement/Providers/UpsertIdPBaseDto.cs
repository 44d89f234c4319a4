/*
 * Shared base for provider upserts. Name is required and may be at most 100 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public abstract class UpsertIdPBaseDto
{
    [Required]
    [MaxLength(100, ErrorMessage = "Name is too long.")]
    public string Name { get; set; }
}
