namespace Morph.Server.Dto.V1.Auth;

public enum PasswordAuthProviderTypeDto
{
    Unknown,
    IntegrationId
}
