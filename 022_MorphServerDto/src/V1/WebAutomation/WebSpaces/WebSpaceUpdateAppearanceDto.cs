/*
 * Validates appearance changes: title length and header color; unlike the read model it carries no
 * logo.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation.WebSpaces;

public sealed class WebSpaceUpdateAppearanceDto
{
    [MaxLength(1000, ErrorMessage = "Welcome Screen Title length exceeded (more than 1000 chars).")]
    public string? WelcomeScreenTitle { get; set; }

    public MessageTextDto? WelcomeScreenText { get; set; }

    /// <summary>
    /// Requires # plus three or six hex digits, so #fff and #1A2b3C pass and #ffff fails; a null
    /// color skips the check.
    /// </summary>
    [RegularExpression("^#([A-Fa-f0-9]{6}|[A-Fa-f0-9]{3})$")]
    public string? HeaderBackgroundColor { get; set; }
}
