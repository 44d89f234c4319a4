/*
 * Requests a public URL preview for a slug, which must be non-empty.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceRoutines;

public sealed class PreviewPublicUrlRequestDto
{
    [Required]
    [MinLength(1)]
    public string Slug { get; set; } = null!;
}
