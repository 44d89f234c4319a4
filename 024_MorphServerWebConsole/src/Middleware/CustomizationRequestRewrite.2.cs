/*
 * Two convention-based middleware classes. TestLocalizationMiddleware writes an information log
 * entry before and after the rest of the pipeline runs, and CustomizationRequestRewrite hands each
 * request straight to the next delegate.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Morph.Server.BusinessLogic.Services;
using Microsoft.AspNetCore.Http.Extensions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.FSResources;
using Morph.Server.WebConsole.Helper;
using Microsoft.AspNetCore.Mvc;
using System.Text.Json.Serialization;
using Morph.Server.WebConsole.Services.Localization;
using Morph.Server.BusinessLogic.Logging;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Middleware;


public class TestLocalizationMiddleware
{

    /// <summary>
    /// Constructor parameters are resolved once, when the pipeline is built, so they are shared by
    /// all requests.
    /// </summary>
    public TestLocalizationMiddleware( RequestDelegate nextDelegate, IAdvancedLogger logger )
    {
        this._logger = logger;
        this._nextDelegate = nextDelegate;
    }

    public async Task InvokeAsync( HttpContext context  )
    {
        _logger.LogInformation("Before localization processing!!!!!!!!!");

        // The second entry is written only after every later middleware and the endpoint have
        // finished, and not at all if they throw.
        await _nextDelegate( context );

        _logger.LogInformation("After  localization processing!!!!!!!!");
    }

    IAdvancedLogger         _logger;
    RequestDelegate         _nextDelegate;
}


public partial class CustomizationRequestRewrite
{
    public CustomizationRequestRewrite( RequestDelegate nextDelegate, 
                                         IAdvancedLogger logger,
                                        CachedEncodedUserCustomizationService optionalValueProviderService,
                                        WorkspaceJsonElementsHolder? elementsHolder)
    {
        this._logger = logger;
        this._nextDelegate = nextDelegate;
        this._cachedEncodedCustomizationService = optionalValueProviderService;
        this._jsonsCachedHolder = elementsHolder;

    }

    /// <summary>
    /// Parameters after HttpContext are resolved from the request's services on each call; this is
    /// how per-request services reach an instance built once.
    /// </summary>
    public async Task InvokeAsync( HttpContext context, 
                                   ICurrentContext currentContext, 
                                   FileStructureLocalizingService fileStriuctureLocalizers  )
    {
        await _nextDelegate( context );
    }

    IAdvancedLogger?         _logger;

    RequestDelegate         _nextDelegate;

    WorkspaceJsonElementsHolder? _jsonsCachedHolder;

    CachedEncodedUserCustomizationService  _cachedEncodedCustomizationService;
   
}
