/*
 * Applies a CORS policy to custom API requests that carry an Origin header. The policy is named
 * "Default" and is looked up per request. It is evaluated and its headers are added to the
 * response. A preflight request is then ended early with a 204 result, so no later step runs and
 * the CORS headers already set are kept. Any other request continues: the context is returned,
 * which tells the pipeline to go on to the next step.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Primitives;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Infrastructure.Cors;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
    using Morph.Server.FSLogic.Models.CustomApiServer;

    public class CustomApiCorsMiddleware:ICustomApiServerMiddleware
    {
        private readonly IApiServerCorsPolicyProvider _apiServerCorsPolicyProvider;
        private readonly ICorsService _corsService;

        /// <summary>
        /// Its order value of 1 is the lowest in CustomApiServerMiddlewareOrder.
        /// </summary>
        public int Order => CustomApiServerMiddlewareOrder.CustomApiCorsMiddleware;

        public CustomApiCorsMiddleware(IApiServerCorsPolicyProvider apiServerCorsPolicyProvider, ICorsService corsService)
        {
            _apiServerCorsPolicyProvider = apiServerCorsPolicyProvider;
            _corsService = corsService;
        }

        public async Task<object> ProcessRequestAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            // Requests with no Origin header skip all CORS handling and get no CORS response
            // headers.
            if (context.AdaptedHttpRequest.Headers.ContainsKey(CorsConstants.Origin))
            {
                // If the provider returns null for "Default", the request passes through
                // unchanged, preflight included.
                var corsPolicy = await _apiServerCorsPolicyProvider.GetPolicyAsync(context, "Default");

                if (corsPolicy != null)
                {
                    var corsResult = _corsService.EvaluatePolicy(context, corsPolicy);

                    // The headers are applied to the response right away, so a later step or a
                    // short-circuit result is sent with them already in place.
                    _corsService.ApplyResult(corsResult, context.AdaptedHttpResponse);

                    var accessControlRequestMethod = context.AdaptedHttpRequest.Headers.GetValueOrEmptyString(CorsConstants.AccessControlRequestMethod);

                    // A request counts as preflight only when both hold: the method matches the
                    // preflight method, ignoring case, and Access-Control-Request-Method is
                    // non-empty. An OPTIONS request without that header continues down the
                    // pipeline.
                    if (string.Equals(context.AdaptedHttpRequest.Method, CorsConstants.PreflightHttpMethod, StringComparison.OrdinalIgnoreCase) &&
                        !StringValues.IsNullOrEmpty(accessControlRequestMethod))
                    {
                        // We need to preserve cors headers, thats why we short-circuit the pipeline here, because Cors response headers are already set.
                        return new NoContentActionResult();
                    }
                }
            }

            return context;
        }

        /// <summary>
        /// Bypassing this step does nothing.
        /// </summary>
        public Task BypassRequestAsync(ApiServerContext apiServerContext, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
