/*
 * Describes a web space's look: welcome title and text, logo image and header background color.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpaces;

public sealed class WebSpaceAppearanceDto
{
    public string? WelcomeScreenTitle { get; set; }

    public MessageTextDto? WelcomeScreenText { get; set; }

    public ImageDto? Logo { get; set; }

    public string? HeaderBackgroundColor { get; set; }
}
