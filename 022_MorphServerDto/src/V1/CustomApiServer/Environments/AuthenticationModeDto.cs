namespace Morph.Server.Dto.V1.CustomApiServer.Environments;

public enum AuthenticationModeDto
{
    None,
    HttpBasic,
    WindowsIdentity,
    APIKeys,
    /// <summary>Second spelling of <see cref="APIKeys"/>, the same value.</summary>
    ApiKeys = APIKeys
}
