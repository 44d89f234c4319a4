/*
 * Wraps a web space's ACL entries in Values.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;

public sealed class WebSpaceAclListDto
{
    public WebSpaceAclItemDto[] Values { get; set; } = null!;
}
