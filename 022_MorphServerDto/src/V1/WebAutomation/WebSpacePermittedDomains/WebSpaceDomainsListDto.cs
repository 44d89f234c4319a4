/*
 * Lists domain entries together with the web space's domain restriction mode.
 */
using Morph.Server.Dto.V1.WebAutomation.WebSpaces;

namespace Morph.Server.Dto.V1.WebAutomation.WebSpacePermittedDomains;

public class WebSpaceDomainsListDto
{
    public WebSpaceDomainRestrictionModeDto RestrictionMode { get; set; }

    public WebSpaceDomainDto[] Values { get; set; } = null!;
}
