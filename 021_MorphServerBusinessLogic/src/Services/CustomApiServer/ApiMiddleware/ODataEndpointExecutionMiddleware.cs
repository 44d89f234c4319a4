/*
 * Performs the OData request that ODataRoutingMiddleware classified. Metadata and service-document
 * requests go to the module handler. Entity-data requests go to the endpoint handler together with
 * the endpoint the routing step chose. The handler's return value becomes this step's result.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.FSContracts;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

    public class ODataEndpointExecutionMiddleware:ICustomApiServerMiddleware
    {
        private readonly IODataEndpointHandler _odataEndpointHandler;
        private readonly IODataModuleHandler _odataModuleHandler;

        public ODataEndpointExecutionMiddleware(IODataEndpointHandler odataEndpointHandler, IODataModuleHandler odataModuleHandler)
        {
            _odataEndpointHandler = odataEndpointHandler;
            _odataModuleHandler = odataModuleHandler;
        }

        public int Order => CustomApiServerMiddlewareOrder.ODataEndpointExecutionMiddleware;

        public async Task<object> ProcessRequestAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            // ODataRequestKind is set only by the routing step. So this switch depends on that
            // step having run and having returned the context rather than an error result.
            switch (context.ODataRequestKind)
            {
                case ODataRequestKind.Metadata:
                    // Metadata and service-document requests need no routed endpoint; they
                    // describe the OData service as a whole.
                    return await _odataModuleHandler.HandleMetadataAsync(context, cancellationToken);
                case ODataRequestKind.ServiceDocument:
                    return await _odataModuleHandler.HandleServiceDocumentAsync(context, cancellationToken);
                case ODataRequestKind.EntityData:
                    // Entity data is the only kind that reads RoutedODataEndpoint. The routing
                    // step sets it together with this kind, so None here means the routing step
                    // was skipped.
                    if (context.RoutedODataEndpoint.IsNone())
                    {
                        throw new Exception("Unable to process entity data request without a valid RoutedODataEndpoint");
                    }

                    return await _odataEndpointHandler.HandleAsync(context, context.RoutedODataEndpoint.Value, cancellationToken);
                default:
                    // Any kind not listed above throws, and the value is included in the message.
                    throw new Exception($"Unknown ODataRequestKind: {context.ODataRequestKind}");
            }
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
