/*
 * Describes a web space: name, public URL and slug, with optional identity providers, appearance,
 * domain restrictions and authentication settings.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpaces;

public sealed class WebSpaceDto
{
    public string? Name { get; set; }

    public string? PublicUrl { get; set; }

    public string? Slug { get; set; }

    public IdentityProvidersDto? IdentityProviders { get; set; }

    public WebSpaceAppearanceDto? Appearance { get; set; }

    public WebSpaceDomainRestrictionsDto? DomainRestrictions { get; set; }

    public WebSpaceAuthenticationDto? Authentication { get; set; }
}
