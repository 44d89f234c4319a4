using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public static class ODataServerIocConfiguration
    {
        /// <summary>
        /// Registers the OData-specific middleware (routing + execution) as singletons so they
        /// can be resolved by BuildPipelineExecutor.
        /// </summary>
        public static IServiceCollection AddODataApiServer(this IServiceCollection services)
        {
            // Singletons, so BuildPipelineExecutor gets the same instances every time it resolves
            // them.
            services.AddSingleton<ODataRoutingMiddleware>();
            services.AddSingleton<ODataEndpointExecutionMiddleware>();
            return services;
        }

        /// <summary>
        /// Factory function that assembles the middleware pipeline for CustomApiServer.
        /// Registered middleware other than convention routing and execution come first,
        /// followed by the OData routing and execution middleware.
        /// </summary>
        public static IApiMiddlewarePipelineExecutor BuildPipelineExecutor(IServiceProvider sp)
        {
            var stream = sp.GetRequiredService<IHttpStreamCopierAdapter>();
            // The convention routing and execution middleware are filtered out, so OData routing
            // and execution replace them at the end of the pipeline. All other registered
            // middleware keeps its registration order.
            var dynamicEndpoints = sp.GetServices<ICustomApiServerMiddleware>()
                .Where(m => m is not CustomApiRoutingMiddleware
                         && m is not CustomApiEndpointExecutionMiddleware);
            var odataRouting = sp.GetRequiredService<ODataRoutingMiddleware>();
            var odataExecution = sp.GetRequiredService<ODataEndpointExecutionMiddleware>();

            // Order matters: OData routing must run before OData execution.
            return new ApiMiddlewarePipelineExecutor(stream,
                dynamicEndpoints
                    .Concat(new ICustomApiServerMiddleware[] { odataRouting, odataExecution }));
        }
    }
}
