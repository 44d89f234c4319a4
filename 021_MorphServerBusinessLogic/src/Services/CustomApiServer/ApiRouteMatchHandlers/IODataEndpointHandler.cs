/*
 * Declares the handler that turns an OData endpoint plus the current request context into an
 * action result, asynchronously with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;

public interface IODataEndpointHandler
{
    Task<IApiServerActionResult> HandleAsync (ApiServerContext context, ODataServerEndpoint endpoint, CancellationToken cancellationToken);
}
