using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <summary>
    /// A service which manipulates a custom API endpoints
    /// </summary>
    public interface IApiServerEndpointManagementService
    {
        /// <summary>
        /// Create a new custom API endpoint in space
        /// </summary>
        Task<ApiServerEndpoint> CreateEndpointAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, CreateEndpointRequest createEndpointRequest);

        /// <summary>
        /// Updates an endpoint in the space and returns it.
        /// </summary>
        Task<ApiServerEndpoint> UpdateEndpointAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, UpdateEndpointRequest updateEndpointRequest);
        
        /// <summary>
        /// Deletes the endpoint named by the request from the space.
        /// </summary>
        Task DeleteEndpointAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, DeleteEndpointRequest deleteEndpointRequest);
    }
}
