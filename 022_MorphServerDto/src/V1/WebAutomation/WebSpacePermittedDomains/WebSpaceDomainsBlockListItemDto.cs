/*
 * One block-list entry, holding only the domain string.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpacePermittedDomains;

public class WebSpaceDomainsBlockListItemDto
{
    public string Domain { get; set; } = null!;
}
