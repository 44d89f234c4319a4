/*
 * Turns an ambiguous route match, where more than one endpoint fits the request, into an immediate
 * 500 error with code CONFIGURATION_ERROR.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;
using CustomRouteMatchError = Morph.Server.BusinessLogic.Services.CustomApiServer.Models.CustomRouteMatchError;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;

public sealed class FoundMultipleEndpointsMatchHandler : CustomRouteMatchHandlerBase, ICustomRouteMatchHandler<CustomRouteMatchError.FoundMultipleEndpoints>
{
    /// <summary>
    /// This is reported as a server-side configuration problem, not a client error. The match
    /// details, context and token are ignored, and the returned task is already completed.
    /// </summary>
    public Task<IApiServerActionResult> HandleEndpointMatch(ApiServerContext apiServerContext, CustomRouteMatchError.FoundMultipleEndpoints matchResult, CancellationToken cancellationToken)
    {
        return Task.FromResult<IApiServerActionResult>(new ErrorActionResult(new ApiServerConfigurationErrorResponseData("CONFIGURATION_ERROR", "Multiple matched endpoints"), 500));
    }
}
