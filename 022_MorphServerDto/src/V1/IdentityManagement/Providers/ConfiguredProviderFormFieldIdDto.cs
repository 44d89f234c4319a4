namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public enum ConfiguredProviderFormFieldIdDto
{
    UserConfigurationName,
    GroupConfigurationName
}
