namespace Morph.Server.Dto.V1.IdentityManagement.AclIdentity;

public enum AclIdentityTypeDto
{
    User,
    Group,
    SystemAccount
}
