/*
 * Matches the request's method and URL segment against the configured custom endpoints. It records
 * the candidate endpoint definition for the transaction details and then picks one of three
 * outcomes. A single match is stored on the context for later steps. A preflight match simply
 * continues. A match error runs its own result and so ends the pipeline.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

    public class CustomApiRoutingMiddleware:ICustomApiServerMiddleware
    {
        private readonly ICustomApiServerEndpointMatchFinder _customApiServerEndpointMatchFinder;

        public int Order => CustomApiServerMiddlewareOrder.CustomApiRoutingMiddleware;

        public CustomApiRoutingMiddleware(ICustomApiServerEndpointMatchFinder customApiServerEndpointMatchFinder)
        {
            _customApiServerEndpointMatchFinder = customApiServerEndpointMatchFinder;
        }

        public async Task<object> ProcessRequestAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            // The match uses only the endpoint collection, the HTTP method and UrlSegment; headers
            // are not involved.
            var matchResult = _customApiServerEndpointMatchFinder.FindMatch(
                context.ApiServerEndpointsCollection,
                context.AdaptedHttpRequest.Method,
                context.UrlSegment);

            // This is recorded before the switch, so even failed matches leave the possible
            // definition in the transaction details.
            context.ApiServerTransactionDetailsBuilder.SetPossibleEndpointDefinition(matchResult.ApiEndpointDefinition);

            switch (matchResult)
            {
                case CustomRouteMatchResult.FoundSingleEndpoint s:
                    // SetRoutedEndpoint has to run here, because
                    // CustomApiEndpointExecutionMiddleware throws without it.
                    context.SetRoutedEndpoint(s.Endpoint);
                    // Continuing further to check the headers of ApiServerAuthenticationMiddleware, passing the context.
                    return context;
                // A preflight match returns the context without a routed endpoint. It relies on
                // the CORS step having already answered preflight requests that it recognizes.
                case CustomRouteMatchResult.PreflightValidation _:
                    return context;
                case CustomRouteMatchResult.MatchError error:
                    // The error variant builds its own response, such as a not-found or
                    // method-not-allowed result, and that object becomes this step's return value.
                    return await error.RouteMatchError.ExecuteMatchResultAsync(context, cancellationToken);
                default:
                    // Any match result type added later must get a case here, or every request
                    // producing it throws.
                    throw new NotSupportedException("matchResult not supported");
            }
        }

        public Task BypassRequestAsync(ApiServerContext apiServerContext, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
