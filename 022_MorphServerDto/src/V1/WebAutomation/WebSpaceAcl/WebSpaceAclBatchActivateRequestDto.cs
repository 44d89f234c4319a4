/*
 * Lists ACL entry ids to activate; an empty array fails MinLength(1).
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;

public class WebSpaceAclBatchActivateRequestDto
{
    [MinLength(1)]
    public string[] Ids { get; set; } = null!;
}
