using Morph.Server.BusinessLogic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.ViewModels;

using System;

using Morph.Server.WebConsole.Filters;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Morph.Server.WebConsole.Controllers
{
    /// <summary>
    /// Catalog controller that allows visualization and sharing
    /// of projects created locally and sent to the server, that
    /// are available on the server and not for executing jobs in them.
    /// </summary>
    [ApiVersionNeutral]
    [AllowAnonymous]
    [ServiceFilter(typeof(RequireSpaceContextAttribute))]
    public class CatalogController : BaseWebController
    {
        /// <summary>
        /// Takes no services; the base controller supplies everything the view needs.
        /// </summary>
        public CatalogController()
        {
        }

        /// <summary>
        /// Returns index page of the controller. This controller does
        /// not have any scenario action right now. 
        /// </summary>
        [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
        public IActionResult Index()
        {
            // No-store caching keeps a page rendered for one space from being served from cache
            // for another space.
            return View();
        }

    }
}
