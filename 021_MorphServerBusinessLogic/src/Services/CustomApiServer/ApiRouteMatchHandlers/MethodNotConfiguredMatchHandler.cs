/*
 * Reports an endpoint whose HTTP method binding has no project behind it as a 500 configuration
 * error with a fixed message.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;
using CustomRouteMatchError = Morph.Server.BusinessLogic.Services.CustomApiServer.Models.CustomRouteMatchError;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;

public sealed class MethodNotConfiguredMatchHandler : CustomRouteMatchHandlerBase, ICustomRouteMatchHandler<CustomRouteMatchError.MethodNotConfigured>
{
    /// <summary>
    /// Like the other match-error handlers, this returns an already completed task and reads
    /// neither the context, the match result nor the cancellation token.
    /// </summary>
    public Task<IApiServerActionResult> HandleEndpointMatch(ApiServerContext apiServerContext, CustomRouteMatchError.MethodNotConfigured matchResult, CancellationToken cancellationToken)
    {
        return Task.FromResult<IApiServerActionResult>(new ErrorActionResult( new ApiServerConfigurationErrorResponseData("CONFIGURATION_ERROR", "Not configured (project not specified)"), 500));
    }
}
