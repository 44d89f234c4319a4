/*
 * Removes domains in bulk; an empty array fails MinLength(1).
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation.WebSpacePermittedDomains;

public class WebSpaceDomainsBatchDeleteRequestDto
{
    [MinLength(1)]
    public string[] Domains { get; set; } = null!;
}
