/*
 * Audit result for a user group, given as an array of explicit space access items.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.GroupAccessAudit;

public class UserGroupAccessAuditResultDto
{
    public SpaceAccessItemDto[] ExplicitSpaceAccess { get; set; }
}
