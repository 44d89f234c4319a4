namespace Morph.Server.Dto.V1.IdentityManagement;

public enum UserKindDto
{
    Regular,
    System,
    Anonymous,
    PwdSpaceLegacy
}
