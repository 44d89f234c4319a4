/*
 * Serves one page to anonymous callers, with response caching turned off. Before the action runs,
 * ASP.NET Core resolves the RequireSpaceContextAttribute filter from dependency injection.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.ViewModels;
using Morph.Server.WebConsole.Filters;

namespace Morph.Server.WebConsole.Controllers
{
    [ApiVersionNeutral]
    [AllowAnonymous]
    [ServiceFilter(typeof(RequireSpaceContextAttribute))]
    public class ApiServerController : BaseWebController
    {

        /// <summary>
        /// Returns index page of the controller.
        /// </summary>
        [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
        public IActionResult Index()
        {
            // With no view name given, MVC renders the view that matches the action name, Index,
            // for this controller.
            return View();
        }
    }
}
