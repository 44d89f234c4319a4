namespace Morph.Server.Dto.V1.IdentityManagement;

public enum UserAccountStateDto
{
    Active,
    Inactive,
    Suspended = Inactive,
    Valid
}
