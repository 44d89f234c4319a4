/*
 * Answers a route lookup that found no endpoint with an immediate 404 error result, carrying the
 * code NOTFOUND and a fixed message.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using CustomRouteMatchError = Morph.Server.BusinessLogic.Services.CustomApiServer.Models.CustomRouteMatchError;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;

public sealed class EndpointNotFoundMatchHandler : CustomRouteMatchHandlerBase, ICustomRouteMatchHandler<CustomRouteMatchError.EndpointNotFound>
{
    /// <summary>
    /// Completes synchronously through Task.FromResult. The context, match details and cancellation
    /// token are not read, so every miss gets the identical response.
    /// </summary>
    public Task<IApiServerActionResult> HandleEndpointMatch(ApiServerContext apiServerContext, CustomRouteMatchError.EndpointNotFound matchResult, CancellationToken cancellationToken)
    {
        return Task.FromResult<IApiServerActionResult>(new ErrorActionResult(new ApiServerConfigurationErrorResponseData("NOTFOUND", "Endpoint not found"), 404));
    }
}
