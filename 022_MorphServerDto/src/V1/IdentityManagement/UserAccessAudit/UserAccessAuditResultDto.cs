/*
 * Audit result for a user, given as explicit space access items in the same shape as the group
 * audit.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.UserAccessAudit;

public class UserAccessAuditResultDto
{
    public SpaceAccessItemDto[] ExplicitSpaceAccess { get; set; }
}
