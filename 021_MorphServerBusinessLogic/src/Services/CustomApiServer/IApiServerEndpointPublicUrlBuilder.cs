/*
 * Builds a public endpoint URL from environment settings, either for an API endpoint or for a
 * custom route.
 */
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public interface IApiServerEndpointPublicUrlBuilder
{
    ApiEndpointPublicUrl Build(ApiServerEndpoint apiServerEndpoint, ApiServerEnvironmentSettings environmentSettings);
    ApiEndpointPublicUrl Build(CustomRoute customRoute, ApiServerEnvironmentSettings environmentSettings);
}
