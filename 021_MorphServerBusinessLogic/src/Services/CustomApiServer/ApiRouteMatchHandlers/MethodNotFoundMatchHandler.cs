/*
 * Produces a 404 NOTFOUND error when the route matched but no handler exists for the request's
 * HTTP method.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;
using CustomRouteMatchError = Morph.Server.BusinessLogic.Services.CustomApiServer.Models.CustomRouteMatchError;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;

public sealed class MethodNotFoundMatchHandler : CustomRouteMatchHandlerBase, ICustomRouteMatchHandler<CustomRouteMatchError.MethodNotFound>
{
    /// <summary>
    /// The method from the match result is concatenated into the message, so PATCH gives "HTTP
    /// method PATCH is not configured for this URL." The status is 404, not the 405 that
    /// MethodNotAllowed returns.
    /// </summary>
    public Task<IApiServerActionResult> HandleEndpointMatch(ApiServerContext apiServerContext, CustomRouteMatchError.MethodNotFound matchResult, CancellationToken cancellationToken)
    {
        return Task.FromResult<IApiServerActionResult>(new ErrorActionResult(new ApiServerConfigurationErrorResponseData("NOTFOUND", "HTTP method " + matchResult.HttpMethod + " is not configured for this URL."), 404));
    }
}
