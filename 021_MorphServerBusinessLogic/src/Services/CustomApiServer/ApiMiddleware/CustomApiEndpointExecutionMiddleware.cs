/*
 * Runs the custom endpoint that the routing step put on the context by handing it to
 * IApiServerRoutedEndpointHandler. Whatever the handler returns becomes this step's result. It has
 * order 5 and relies on CustomApiRoutingMiddleware having called SetRoutedEndpoint earlier in the
 * same request.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.FSContracts;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
    using Morph.Server.FSLogic.Models.CustomApiServer;

    public class CustomApiEndpointExecutionMiddleware:ICustomApiServerMiddleware
    {
        private readonly IApiServerRoutedEndpointHandler _apiServerRoutedEndpointHandler;

        public CustomApiEndpointExecutionMiddleware(IApiServerRoutedEndpointHandler apiServerRoutedEndpointHandler)
        {
            _apiServerRoutedEndpointHandler = apiServerRoutedEndpointHandler;
        }

        public int Order => CustomApiServerMiddlewareOrder.CustomApiEndpointExecutionMiddleware;

        public async Task<object> ProcessRequestAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            // The routing step sets RoutedEndpoint only for a single-endpoint match. A request
            // routed as PreflightValidation that has not been answered by an earlier step arrives
            // here with None and raises this exception.
            if (context.RoutedEndpoint.IsNone())
            {
                throw new Exception("Unable to process request without a valid RoutedEndpoint");
            }

            // .Value is safe to read here because of the None check above.
            return await _apiServerRoutedEndpointHandler.HandleAsync(context, context.RoutedEndpoint.Value, cancellationToken);
        }

        public Task BypassRequestAsync(ApiServerContext apiServerContext, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
