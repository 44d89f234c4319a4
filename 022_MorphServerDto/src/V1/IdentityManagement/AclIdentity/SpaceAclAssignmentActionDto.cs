namespace Morph.Server.Dto.V1.IdentityManagement.AclIdentity;

public enum SpaceAclAssignmentActionDto
{
    ViewEffectivePermissions,
    View,
    Edit,
    Update,
    Remove,
    Delete
}
