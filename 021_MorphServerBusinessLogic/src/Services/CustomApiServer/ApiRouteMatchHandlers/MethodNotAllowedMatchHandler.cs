/*
 * Builds the 405 response for a request whose URL matched but whose HTTP method is not allowed
 * there, adding an Allow header that lists the permitted methods.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;
using CustomRouteMatchError = Morph.Server.BusinessLogic.Services.CustomApiServer.Models.CustomRouteMatchError;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;

public sealed class MethodNotAllowedMatchHandler : CustomRouteMatchHandlerBase, ICustomRouteMatchHandler<CustomRouteMatchError.MethodNotAllowed>
{
    public Task<IApiServerActionResult> HandleEndpointMatch(ApiServerContext apiServerContext, CustomRouteMatchError.MethodNotAllowed matchResult, CancellationToken cancellationToken)
    {
        // The message names the rejected method taken from the match result, and the allowed list
        // comes from the same match.
        return Task.FromResult<IApiServerActionResult>(ErrorResult(matchResult.AllowedMethods, $"HTTP method {matchResult.HttpRequestMethod} is not configured for this URL"));
    }
    
    /// <summary>
    /// Public and static, so the same 405 result can be built without a handler instance. Methods
    /// are joined with a comma and a space, so GET and POST give the header value "GET, POST", and
    /// an empty collection gives an empty value.
    /// </summary>
    public static ErrorActionResult ErrorResult(IReadOnlyCollection<string> allowedMethods, string message)
    {
        return new ErrorActionResult
        (
            new ApiServerConfigurationErrorResponseData("NOTFOUND", message), 
            405,
            new Dictionary<string,string>
            {
                { "Allow", string.Join(", ", allowedMethods) }
            }
        );
    }
}
