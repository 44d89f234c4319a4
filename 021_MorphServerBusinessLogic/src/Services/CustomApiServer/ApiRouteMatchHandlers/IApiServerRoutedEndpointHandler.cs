/*
 * Declares a handler that takes the request context and the endpoint a route resolved to and
 * returns an action result.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers
{
    public interface IApiServerRoutedEndpointHandler
    {
        /// <summary>
        /// The action result is not written to the response here; writing happens later through
        /// IApiServerActionResult.ExecuteResultAsync.
        /// </summary>
        Task<IApiServerActionResult> HandleAsync(ApiServerContext apiServerContext, ApiServerRoutedEndpoint routedEndpoint, CancellationToken cancellationToken);
    }
}
