/*
 * One domain entry, holding only the domain string.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpacePermittedDomains;

public sealed class WebSpaceDomainDto
{
    public string Domain { get; set; } = null!;
}
