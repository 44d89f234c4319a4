/*
 * Routes HTTP traffic arriving on the custom API route to a runnable API module and runs it
 * through the engine. A request gets 503 while the platform is not running. It gets 404 when the
 * route values are missing or no module matches the environment prefix. Otherwise the request and
 * response are wrapped in adapted forms and passed to the engine with a disposable chain tied to
 * the response. Any exception is logged and becomes a 500 if the response has not started.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;
using Morph.CSContracts.Disposable;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.WebConsole.Middleware.CustomApiServer
{
    public class ApiServerTrafficEntryPoint
    {
        private readonly IApiServerRoutedModules _apiServerRoutedModules;
        private readonly ICustomApiServerEngine _customApiServerEngine;
        private readonly IApiServerPlatformService _apiServerPlatformService;
        private readonly IAdaptedHttpRequestBuilder _adaptedHttpRequestBuilder;
        private readonly IEventBusPipe<ApiServerTrafficEntryPoint> _eventBusPipe;

        public ApiServerTrafficEntryPoint(
            IApiServerRoutedModules apiServerRoutedModules,
            ICustomApiServerEngine customApiServerEngine,
            IApiServerPlatformService apiServerPlatformService,
            IAdaptedHttpRequestBuilder adaptedHttpRequestBuilder,
            IEventBusPipe<ApiServerTrafficEntryPoint> eventBusPipe)
        {
            _apiServerRoutedModules = apiServerRoutedModules;
            _customApiServerEngine = customApiServerEngine;
            _apiServerPlatformService = apiServerPlatformService;
            _adaptedHttpRequestBuilder = adaptedHttpRequestBuilder;
            _eventBusPipe = eventBusPipe;
        }


        /// <summary>
        /// The handler sets only status codes for rejections and never writes a body itself, so
        /// rejected requests return an empty response.
        /// </summary>
        public async Task RequestDelegate(HttpContext context)
        {
            try
            {
                if (!_apiServerPlatformService.IsRunning)
                {
                    context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                    return;
                }

                var maxRequestBodySizeFeature = context.Features.Get<IHttpMaxRequestBodySizeFeature>();

                var routeData = context.GetRouteData();
                // Both values come from the route template: the environment prefix picks the
                // module, and the path is the part handed to the module. An empty path string
                // still passes, but a null prefix or an empty one gives 404.
                var apiEnvironmentPrefixUrl = routeData.Values["environment-url-prefix"]?.ToString();
                if (string.IsNullOrEmpty(apiEnvironmentPrefixUrl) ||
                    routeData.Values["path"] is not string apiModuleUrlPath)
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }

                // A missing module and a module that is not runnable both give the same 404 as a
                // malformed route.
                if (!_apiServerRoutedModules.TryFindRunnableModule(apiEnvironmentPrefixUrl, out var runnableApiModule))
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }

                // The chain is disposed by ASP.NET Core when the response finishes. Resources that
                // the builder and the engine add to it therefore stay alive until the body has
                // been sent.
                var disposableChain = new DisposableChain();
                context.Response.RegisterForDispose(disposableChain);

                var adaptedHttpRequest = _adaptedHttpRequestBuilder.Build(
                    context,
                    runnableApiModule.Environment.Settings.RequestSamples,
                    runnableApiModule.Environment.Settings.ProxyOptions,
                    disposableChain);
                // HEAD responses must carry no body, so writes are blocked for them while headers
                // and status are still set.
                var adaptedHttpResponse = new AdaptedHttpResponse(
                    context.Response,
                    responseBodyWritePermitted: !context.Request.Method.IsHead());


                // RequestAborted lets the engine stop work when the client disconnects.
                // context.User carries the authenticated identity into module execution.
                await _customApiServerEngine.ExecuteRequestAsync(
                    adaptedHttpRequest,
                    adaptedHttpResponse,
                    disposableChain,
                    runnableApiModule,
                    apiModuleUrlPath,
                    context.User,
                    context.RequestAborted);
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, "ApiServer TrafficEntryPoint exception");
                // Once headers are sent the status can no longer be set; the exception is still
                // logged.
                if (!context.Response.HasStarted)
                {
                    context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                }
            }
        }
    }
}
