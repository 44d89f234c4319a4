/*
 * Declares two ways to build an API server module for a space and environment, both of which also
 * take the OData endpoints.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public interface IApiServerModuleBuilder
    {
        Task<ApiServerModule> BuildFor (IServerSpace serverSpace, ApiServerEnvironment apiServerEnvironment, ApiEndpointConfigurationsContent configurationsContent, ODataEndpointsCollection odataEndpoints);
        /// <summary>
        /// This overload starts from a mass compilation result, where the first one starts from raw
        /// endpoint configuration content.
        /// </summary>
        Task<ApiServerModule> BuildFor (IServerSpace serverSpace, ApiServerEnvironment apiServerEnvironment, MassEndpointCompilationResult massEndpointCompilationResult, ODataEndpointsCollection odataEndpoints);
    }
}
