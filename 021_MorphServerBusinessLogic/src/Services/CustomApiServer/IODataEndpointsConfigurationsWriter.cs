using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <summary>
    /// Writes and deletes the configuration files of the OData endpoints.
    /// </summary>
    public interface IODataEndpointsConfigurationsWriter
        : IEndpointsConfigurationsWriter<ODataEndpointDefinition, ODataEndpointConfiguration>
    {
    }
}
