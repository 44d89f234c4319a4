namespace Morph.Server.Dto.V1.IdentityManagement;

public enum UserGroupStateDto
{
    Enabled,
    Suspended,
    Valid
}
