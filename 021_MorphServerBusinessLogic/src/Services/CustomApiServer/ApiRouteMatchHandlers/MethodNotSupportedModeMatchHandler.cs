/*
 * Maps an endpoint configured in an unsupported mode to an immediate 500 CONFIGURATION_ERROR
 * result.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;
using CustomRouteMatchError = Morph.Server.BusinessLogic.Services.CustomApiServer.Models.CustomRouteMatchError;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;

public sealed class MethodNotSupportedModeMatchHandler : CustomRouteMatchHandlerBase,  ICustomRouteMatchHandler<CustomRouteMatchError.NotSupportedMode>
{
    /// <summary>
    /// Unlike the fixed-message handlers, this uses the Reason carried by the match result as the
    /// error text, passed through unchanged. The task is already completed.
    /// </summary>
    public Task<IApiServerActionResult> HandleEndpointMatch(ApiServerContext apiServerContext, CustomRouteMatchError.NotSupportedMode matchResult, CancellationToken cancellationToken)
    {
        return Task.FromResult<IApiServerActionResult>(new ErrorActionResult(new ApiServerConfigurationErrorResponseData("CONFIGURATION_ERROR", matchResult.Reason), 500));
    }
}
