using System.Runtime.Serialization;

namespace Morph.Server.Dto.V1.IdentityManagement;

/// <summary>
/// Written as a number, except where a property writes it as text (the sign-in provider list): there the
/// internal and the AD seamless providers go out under the names the server SDK client reads.
/// </summary>
public enum IdPTypeDto
{
    Unknown,
    Anonymous,
    UserNamePassword,
    ActiveDirectory,
    [EnumMember(Value = "AdSeamlessIdP")] ADSeamless,
    Entra,
    OpenId,
    LegacySpacePwd,
    RescueLogin,
    [EnumMember(Value = "InternalIdP")] IntIdPPwd
}
