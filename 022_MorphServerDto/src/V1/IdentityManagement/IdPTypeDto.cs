namespace Morph.Server.Dto.V1.IdentityManagement;

public enum IdPTypeDto
{
    Unknown,
    Anonymous,
    UserNamePassword,
    ActiveDirectory,
    ADSeamless,
    Entra,
    OpenId,
    LegacySpacePwd,
    RescueLogin,
    IntIdPPwd
}
