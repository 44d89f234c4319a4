/*
 * Blocks HTTP methods that the platform service does not allow. For such a method it returns a 405
 * ErrorActionResult with an Allow header, which ends the pipeline. Otherwise it returns the
 * context so processing continues. Its order of 4 places it after authentication and before
 * endpoint execution.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;
    using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

    public class CustomApiLicensingMiddleware:ICustomApiServerMiddleware
    {
        private readonly IApiServerPlatformService _apiServerPlatformService;

        public int Order => CustomApiServerMiddlewareOrder.CustomApiLicensingMiddleware;

        public CustomApiLicensingMiddleware(IApiServerPlatformService apiServerPlatformService)
        {
            _apiServerPlatformService = apiServerPlatformService;
        }

        public Task<object> ProcessRequestAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            // Check for HTTP requests
            string httpMethod = context.AdaptedHttpRequest.Method;

            // The decision depends entirely on the platform service. For example, if it rejects
            // "DELETE", that request gets the 405 below, whatever endpoint it would have matched.
            if (!_apiServerPlatformService.IsHttpMethodAllowed(httpMethod))
            {
                // Return the ErrorActionResult with 405 status
                var errorResult = new ErrorActionResult(
                    new ApiServerConfigurationErrorResponseData("CONFIGURATION_ERROR", "HTTP method not supported by your license"),
                    405,
                    new Dictionary<string, string>
                    {
                        { "Allow", "GET, HEAD, POST, OPTIONS" }
                    });

                // No async work is done, so the result is wrapped with Task.FromResult. The type
                // argument object lets both the error result and the context share one return
                // type.
                return Task.FromResult<object>(errorResult);
            }
            
            return Task.FromResult<object>(context);
        }

        public Task BypassRequestAsync(ApiServerContext apiServerContext, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
