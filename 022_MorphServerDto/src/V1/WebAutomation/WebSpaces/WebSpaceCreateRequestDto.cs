/*
 * Validates a new web space's name and slug, each rule with its own error message.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation.WebSpaces;

public sealed class WebSpaceCreateRequestDto
{
    /// <summary>
    /// Required also rejects whitespace-only names, so the name must hold 1 to 1000 characters of
    /// real text.
    /// </summary>
    [Required(ErrorMessage = "Name must be a non-empty string.")]
    [MinLength(1, ErrorMessage = "Name must be a non-empty string.")]
    [MaxLength(1000, ErrorMessage = "Name length exceeded (more than 1000 chars).")]
    public string Name { get; set; } = null!;

    [Required(ErrorMessage = "Slug must be a non-empty string.")]
    [MinLength(1, ErrorMessage = "Slug must be a non-empty string.")]
    [MaxLength(80, ErrorMessage = "Slug length exceeded (more than 80 chars).")]
    [RegularExpression(
        @"\A[a-zA-Z0-9\-]*$",
        ErrorMessage = "Slug can contain letters (a-z, A-Z) and numbers (0-9). Also allowed: hyphen (-)"
    )]
    public string Slug { get; set; } = null!;
}
