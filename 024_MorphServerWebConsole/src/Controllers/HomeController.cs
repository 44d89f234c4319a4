/*
 * Routes the site root and error pages: the root redirects to the account index, and Error shows
 * the message of the exception that the exception handler caught. UnauthorizedException and
 * GenerateError only throw, so the error handling can be triggered on demand.
 */
using System;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.WebConsole.Filters;

namespace Morph.Server.WebConsole.Controllers;

public class HomeController : WebController
{
    public IActionResult Index()
    {
        return RedirectToAction(nameof(AccountController.Index), "Account");
    }

    public IActionResult Error()
    {
        // The status is set to 500 before the feature check. If the request did not arrive through
        // the exception handler, there is no feature and the method returns 404 instead.
        Response.StatusCode = StatusCodes.Status500InternalServerError;
        var exceptionFeature = HttpContext.Features.Get<IExceptionHandlerFeature>();
        if (exceptionFeature == null)
        {
            return NotFound();
        }

        ViewBag.ErrorMessage = exceptionFeature.Error.Message;

        return View();
    }

    public IActionResult UnauthorizedException()
    {
        throw new UnauthorizedException();
    }

    public IActionResult GenerateError()
    {
        // The "o" format adds a round-trip UTC timestamp, so each generated error message is
        // distinct.
        throw new Exception("Generated Error " + DateTime.UtcNow.ToString("o"));
    }
}
