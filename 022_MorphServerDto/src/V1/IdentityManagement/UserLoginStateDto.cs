namespace Morph.Server.Dto.V1.IdentityManagement;

public enum UserLoginStateDto
{
    Enabled,
    Disabled
}
