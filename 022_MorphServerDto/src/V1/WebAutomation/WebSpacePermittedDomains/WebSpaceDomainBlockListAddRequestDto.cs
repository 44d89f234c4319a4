/*
 * Adds one domain to the block list; it needs at least three characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation.WebSpacePermittedDomains;

public class WebSpaceDomainBlockListAddRequestDto
{
    [Required]
    [MinLength(3)]
    public string Domain { get; set; } = null!;
}
