/*
 * Declares the registry that records endpoint transactions and clears their data by scope.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public interface IApiTransactionRegistryService
{
    void RegisterEndpointTransaction (ApiServerTransaction transaction);
    /// <summary>
    /// The two RemoveData overloads differ only by id type, so passing an ApiEndpointId or an
    /// ODataEndpointId picks which kind of endpoint is cleared.
    /// </summary>
    void RemoveData(ApiServerModule apiServerModule, ApiEndpointId endpointId);
    void RemoveData(ApiServerModule apiServerModule, ODataEndpointId endpointId);
    void RemoveSpaceData (string spaceName);
    void MassPurgeRequestSamples(ApiServerModule apiServerModule, ApiTransactionResultType resultType);
}
