/*
 * Holds a single flag: whether guest users are allowed.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpaces;

public sealed class WebSpaceAuthenticationDto
{
    public bool AllowGuestUsers { get; set; }
}
