/*
 * Renders status-code error pages after a request has been re-executed for an error status.
 * Requests whose original path starts with "/api" get API error results instead of HTML. For
 * those, a 404 is thrown as an ApiNotFoundException for the ApiErrorFilterAttribute to handle. All
 * other requests get the Error view with the status code.
 */
using System;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Controllers;

/// <summary>
/// This controller is called by Kestrel from StatusCodeErrorHandlingMiddleware.
/// </summary>
[ServiceFilter(typeof(ApiErrorFilterAttribute))]
public class StatusCodeController : Controller
{
    private readonly IEventBusPipe<StatusCodeController> _serviceEventHelper;

    public StatusCodeController(IEventBusPipe<StatusCodeController> serviceEventHelper)
    {
        _serviceEventHelper = serviceEventHelper;
    }

    public IActionResult Error(int id)
    {
        // The re-execute feature exists only when the status-code pages middleware re-ran this
        // request, and it carries the original path.
        var exceptionFeature = HttpContext.Features.Get<IStatusCodeReExecuteFeature>();
        if (exceptionFeature != null)
        {
            string originalPath = exceptionFeature.OriginalPath;
            if (exceptionFeature.OriginalPath.StartsWith("/api", StringComparison.OrdinalIgnoreCase))
            {
                switch (id)
                {
                    case StatusCodes.Status404NotFound:
                        _serviceEventHelper.LogDebug("Requested endpoint " + originalPath + " not found ");
                        // The 404 is logged at debug level and then thrown rather than returned.
                        // Other API statuses not listed in the switch fall through to the HTML
                        // view.
                        throw new ApiNotFoundException("Requested endpoint " + originalPath + " not found");
                    case StatusCodes.Status403Forbidden:
                        return ErrorResponseBuilder.Forbidden("Forbidden");
                    case StatusCodes.Status401Unauthorized:
                        // The Windows external-auth path gets an explicit 401 status on the
                        // result. Other API 401s return the builder's result unchanged.
                        if (exceptionFeature.OriginalPath.IndexOf("/auth/external/windows", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            var apiResult = ErrorResponseBuilder.Unauthorized("Unauthorized");
                            apiResult.StatusCode = StatusCodes.Status401Unauthorized;
                            return apiResult;
                        }
                        return ErrorResponseBuilder.Unauthorized("Unauthorized");

                }
            }
        }

        // On 401 and 403 pages the spaces selector is explicitly shown.
        if (id == 403 || id == 401)
        {
            ViewBag.HideSpacesSelector = false;
        }
        // The original status code is kept on the response and passed to the view through
        // ViewData.
        Response.StatusCode = id;
        ViewData["StatusCode"] = id;
        return View();
    }
}
