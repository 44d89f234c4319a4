using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <summary>
    /// Writes and deletes the configuration files of the custom API server endpoints.
    /// </summary>
    public interface IApiEndpointsConfigurationsWriter
        : IEndpointsConfigurationsWriter<ApiServerEndpointDefinition, ApiServerEndpointConfiguration>
    {
    }
}
