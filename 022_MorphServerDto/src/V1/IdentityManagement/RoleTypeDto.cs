namespace Morph.Server.Dto.V1.IdentityManagement;

public enum RoleTypeDto
{
    Regular,
    Extension,
    Legacy
}
