/*
 * Wraps the allow-list domain entries in Values.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpacePermittedDomains;

public class WebSpaceDomainsAllowListDto
{
    public WebSpaceDomainsAllowListItemDto[] Values { get; set; } = null!;
}
