/*
 * Wraps the configured providers in a Values array.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class ConfiguredProvidersListDto
{
    public ConfiguredProvidersListItemDto[] Values { get; set; }
}
