/*
 * Handles each HTTP request routed to the custom API server. RequestDelegate first checks that the
 * platform service is running. It then reads the custom URL prefix and path from route data, finds
 * a runnable module for the prefix, builds the adapted request and response, and hands them to the
 * request engine. Early exits set 503 or 404 and write no body. Any exception is logged through
 * the event bus pipe and becomes a 500 if the response has not started.
 */
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.CustomApiServer;

using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using Microsoft.AspNetCore.Routing;

namespace Morph.Server.WebConsole.Middleware.CustomApiServer
{
  public sealed class ApiTrafficEntryPoint
  {
    private readonly IApiServerRoutedModules _apiServerRoutedModules;
    private readonly IApiServerPlatformService _apiServerPlatformService;
    private readonly IAdaptedHttpRequestBuilder _adaptedHttpRequestBuilder;
    private readonly IEventBusPipe<ApiTrafficEntryPoint> _eventBusPipe;
    private readonly IApiRequestEngine _engine;

    public ApiTrafficEntryPoint(IApiServerRoutedModules apiServerRoutedModules, IApiServerPlatformService apiServerPlatformService, IAdaptedHttpRequestBuilder adaptedHttpRequestBuilder, IEventBusPipe<ApiTrafficEntryPoint> eventBusPipe, IApiRequestEngine engine)
    {
      _apiServerRoutedModules = apiServerRoutedModules;
      _apiServerPlatformService = apiServerPlatformService;
      _adaptedHttpRequestBuilder = adaptedHttpRequestBuilder;
      _eventBusPipe = eventBusPipe;
      _engine = engine;
    }

    /// <summary>
    /// When false, a route with no path value gives 404. When true, the path becomes an empty
    /// string.
    /// </summary>
    public bool AllowEmptyUrlSegment { get; set; } = false;
    public async Task RequestDelegate(HttpContext context)
    {
      try
      {
        if (!_apiServerPlatformService.IsRunning)
        {
          context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
          return;
        }

        var routeData = context.GetRouteData();

        // Invalid or null prefix
        var customUrlPrefix = routeData.Values[ApiServerConstants.CustomUrlPrefixKey]?.ToString();
        if (string.IsNullOrEmpty(customUrlPrefix))
        {
          context.Response.StatusCode = StatusCodes.Status404NotFound;
          return;
        }

        // No empty url path as apiserver doesn't have default resource
        if (!AllowEmptyUrlSegment && !(routeData.Values["path"] is string))
        {
          context.Response.StatusCode = StatusCodes.Status404NotFound;
          return;
        }

        var path = routeData.Values["path"] as string ?? "";

        if (!_apiServerRoutedModules.TryFindRunnableModule(customUrlPrefix, out var module))
        {
          context.Response.StatusCode = StatusCodes.Status404NotFound;
          return;
        }

        // The chain is registered with the response, so the body wrapper added by the builder is
        // disposed when ASP.NET Core finishes the response, after the engine has run.
        var disposableChain = new Morph.CSContracts.Disposable.DisposableChain();
        context.Response.RegisterForDispose(disposableChain);
        var request = _adaptedHttpRequestBuilder.Build(context, module.Environment.Settings.RequestSamples, module.Environment.Settings.ProxyOptions, disposableChain);
        // HEAD requests get a response whose body writes are discarded, while status and headers
        // still go through.
        var response = new AdaptedHttpResponse(context.Response, responseBodyWritePermitted: !ApiHttpMethods.IsHead(context.Request.Method));


        await _engine.ExecuteRequestAsync(request, response, disposableChain, module, path, context.User, context.RequestAborted);

      }
      catch (Exception ex)
      {
        _eventBusPipe.LogException(ex, "ApiServer TrafficEntryPoint exception");
        // Once headers are sent the status can no longer change, so a failure after that point is
        // only logged.
        if (!context.Response.HasStarted)
        {
          context.Response.StatusCode = StatusCodes.Status500InternalServerError;
        }
      }
    }
  }
}
