namespace Morph.Server.Dto.V1.IdentityManagement;

public enum RoleKindDto
{
    UserDefined,
    SystemDefault,
    Anonymous
}
