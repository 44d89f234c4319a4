/*
 * Computation step of the custom API server middleware chain, placed by its Order constant. It
 * takes the endpoint already routed onto the context and has the injected handler process it,
 * returning the handler's result. Its finalize and bypass steps do nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware
{


    public class CustomApiComputationMiddleware : ICustomApiServerMiddleware
    {
        private readonly IApiServerRoutedEndpointHandler _apiServerRoutedEndpointHandler;

        public int Order => CustomApiServerMiddlewareOrder.CustomApiComputationMiddleware;


        public async Task<object> ProcessRequestAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            // Routing must already have called SetRoutedEndpoint with an endpoint; otherwise the
            // request cannot be processed and an exception is thrown.
            if (OptionExt.IsNone(context.RoutedEndpoint))
            {
                throw new Exception($"Unable to process request without a valid {nameof(context.RoutedEndpoint)}");
            }

            return await _apiServerRoutedEndpointHandler.Handle(context, context.RoutedEndpoint.Value, cancellationToken);
        }

        public Task FinalizeRequestAsync(ApiServerContext apiServerContext, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public Task BypassRequestAsync(ApiServerContext apiServerContext, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public CustomApiComputationMiddleware(IApiServerRoutedEndpointHandler apiServerRoutedEndpointHandler)
        {
            _apiServerRoutedEndpointHandler = apiServerRoutedEndpointHandler;
        }
    }
}
