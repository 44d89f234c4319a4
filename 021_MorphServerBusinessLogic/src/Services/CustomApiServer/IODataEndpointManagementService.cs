/*
 * Declares the creation, update and deletion of OData endpoints in a server space, with each
 * request carrying the initiator context.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public interface IODataEndpointManagementService
{
    /// <summary>
    /// Create and update return the resulting endpoint.
    /// </summary>
    Task<ODataServerEndpoint> CreateEndpointAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, CreateODataEndpointRequest createRequest);
    Task<ODataServerEndpoint> UpdateEndpointAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, UpdateODataEndpointRequest updateRequest);
    /// <summary>
    /// Delete returns only a Task and gives back no endpoint.
    /// </summary>
    Task DeleteEndpointAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, DeleteODataEndpointRequest deleteRequest);
}
