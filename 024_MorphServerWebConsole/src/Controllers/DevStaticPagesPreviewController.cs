/*
 * Renders real error, status, task, debug-info and external-auth views with fixed sample data, so
 * their markup can be checked without triggering the real failure or sign-in paths. Every action
 * first checks the hosting environment and returns 404 outside Development, so these routes look
 * absent elsewhere. Each action passes a hand-built model, ViewData entries, or both, then names
 * the target view by its full path.
 */
using System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.WebConsole.ViewModels;

namespace Morph.Server.WebConsole.Controllers;

/// <summary>
/// Development-only pages to preview static HTML and error markup without triggering the real failure path.
/// </summary>
public sealed class DevStaticPagesPreviewController : Controller
{
    /// <summary>
    /// Captured from DI and read on every request by IsDevelopment.
    /// </summary>
    private readonly IWebHostEnvironment _env;

    public DevStaticPagesPreviewController(IWebHostEnvironment env)
    {
        _env = env;
    }

    /// <summary>
    /// Evaluated per call rather than cached.
    /// </summary>
    private bool IsDevelopment() => _env.IsDevelopment();

    [HttpGet]
    [Route("dev/static-pages-preview")]
    public IActionResult Index()
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        return View();
    }

    /// <summary>
    /// The int? constraint makes a non-numeric segment fail to match, and an absent code defaults
    /// to 404. For example, /error/500 yields status 500, while /error yields 404.
    /// </summary>
    [HttpGet]
    [Route("dev/static-pages-preview/error/{code:int?}")]
    public IActionResult ErrorPreview(int? code)
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        var status = code ?? StatusCodes.Status404NotFound;
        // Setting the response status lets the preview return the same status code the real error
        // page would, instead of 200.
        Response.StatusCode = status;
        ViewData["StatusCode"] = status;

        return View("~/Views/StatusCode/Error.cshtml");
    }

    [HttpGet]
    [Route("dev/static-pages-preview/home/error")]
    public IActionResult HomeError()
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        // The sample message goes through ViewData under the key the error view is given here.
        ViewData["ErrorMessage"] = "Preview: sample application error message.";

        return View("~/Views/Home/Error.cshtml");
    }

    [HttpGet]
    [Route("dev/static-pages-preview/status/starting")]
    public IActionResult StatusStarting()
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        // The starting preview sets PreviewStopping to false and supplies a description, while the
        // stopping preview below sets it to true and supplies no description.
        ViewData["DevPreview"] = true;
        ViewData["PreviewStopping"] = false;
        ViewData["PreviewDescription"] = "The server is configuring domain services.";

        return View("~/Views/StatusPage/Index.cshtml");
    }

    [HttpGet]
    [Route("dev/static-pages-preview/status/stopping")]
    public IActionResult StatusStopping()
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        ViewData["DevPreview"] = true;
        ViewData["PreviewStopping"] = true;

        return View("~/Views/StatusPage/Index.cshtml");
    }

    [HttpGet]
    [Route("dev/static-pages-preview/tasks/started")]
    public IActionResult TaskStarted()
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        // Fixed sample names; SpaceNameNormalized is given as a lowercase form of SpaceName.
        var model = new SpaceTaskStartedViewModel
        {
            SpaceName = "Default",
            SpaceNameNormalized = "default",
            ProjectName = "Sample task name"
        };

        return View("~/Views/Tasks/Started.cshtml", model);
    }

    [HttpGet]
    [Route("dev/static-pages-preview/server/debug-info")]
    public IActionResult ServerDebugInfo()
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        // Both thread counts are fixed at 1000, and the stored info's GeneratedOn is the current
        // UTC time at each request.
        var model = new ServerDebugInfoViewModel
        {
            CompletionPortThreads = 1000,
            WorkerThreads = 1000,
            CurrentDebugInfo = "Preview: sample current debug info.\nSecond line.",
            StoredDebugInfo = new ServerDebugInfo
            {
                Content = "Preview: sample stored debug file content.",
                GeneratedOn = DateTime.UtcNow
            }
        };

        return View("~/Views/Server/DebugInfo.cshtml", model);
    }

    [HttpGet]
    [Route("dev/static-pages-preview/external-auth/admin-rescue-login")]
    public IActionResult ExternalAuthAdminRescueLogin()
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        // The three external-auth previews share this placeholder model and differ only in the
        // view path.
        ViewData["DevPreview"] = true;
        var model = new ExternalAuthViewModel
        {
            Token = "preview",
            SpaceName = "preview",
            ReturnUrl = "/"
        };

        return View("~/Views/ExternalAuth/AdminRescueLogin.cshtml", model);
    }

    [HttpGet]
    [Route("dev/static-pages-preview/external-auth/openid")]
    public IActionResult ExternalAuthOpenId()
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        ViewData["DevPreview"] = true;
        var model = new ExternalAuthViewModel
        {
            Token = "preview",
            SpaceName = "preview",
            ReturnUrl = "/"
        };

        return View("~/Views/ExternalAuth/OpenId.cshtml", model);
    }

    [HttpGet]
    [Route("dev/static-pages-preview/external-auth/windows")]
    public IActionResult ExternalAuthWindows()
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        ViewData["DevPreview"] = true;
        var model = new ExternalAuthViewModel
        {
            Token = "preview",
            SpaceName = "preview",
            ReturnUrl = "/"
        };

        return View("~/Views/ExternalAuth/Windows.cshtml", model);
    }

    [HttpGet]
    [Route("dev/static-pages-preview/external-auth/desktop-login/success")]
    public IActionResult ExternalAuthDesktopLoginSuccess()
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        // Success and failure share one view, and the model factory picks the variant.
        return View("~/Views/ExternalAuth/DesktopLogin.cshtml", DesktopLoginResultViewModel.Succeeded());
    }

    [HttpGet]
    [Route("dev/static-pages-preview/external-auth/desktop-login/failed")]
    public IActionResult ExternalAuthDesktopLoginFailed()
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        return View("~/Views/ExternalAuth/DesktopLogin.cshtml",
            DesktopLoginResultViewModel.Failed("Preview: authentication failed (sample message)."));
    }

    [HttpGet]
    [Route("dev/static-pages-preview/external-auth/error")]
    public IActionResult ExternalAuthError()
    {
        if (!IsDevelopment()) {
            return NotFound();
        }

        // Here the model is a plain string holding the sample message.
        return View("~/Views/ExternalAuth/Error.cshtml", "Preview: external login error (sample message).");
    }
}
