using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

/// <summary>
/// Builds the handler for one HTTP method binding.
/// </summary>
public interface IApiServerHttpMethodHandlerCompiler
{
    /// <summary>
    /// Compile a HTTP method handler for a method and an endpoint configuration
    /// </summary>
    ApiHttpMethodHandler BuildHandler(
        ApiServerEndpointConfiguration endpointConfiguration,
        HttpActionMethodBindingConfiguration methodBindingConfiguration);
}
