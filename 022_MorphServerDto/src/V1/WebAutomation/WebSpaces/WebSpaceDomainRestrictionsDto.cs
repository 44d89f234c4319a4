/*
 * Wraps the domain restriction mode of a web space.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpaces;

public sealed class WebSpaceDomainRestrictionsDto
{
    public WebSpaceDomainRestrictionModeDto RestrictionMode { get; set; }
}
