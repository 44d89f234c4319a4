/*
 * Serves the mapped drives page for one run-as account. Index takes the account id from the
 * request, pairs it with a security disclaimer flag in a view model and renders the Index view.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.ViewModels;

namespace Morph.Server.WebConsole.Controllers
{
[ApiVersionNeutral]
[Authorize(Policy = "AdminAccess")]
    public class MappedDrivesController:BaseWebController
    {
  
        /// <summary>
        /// Responses are marked no-store, so the page is fetched fresh on each request. An id that
        /// is missing or does not parse binds as Guid.Empty.
        /// </summary>
        [HttpGet]
        [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Index(Guid id)
        {
            // The view reads this ViewBag flag to hide the spaces selector.
            this.ViewBag.HideSpacesSelector = true;

            // The disclaimer shows only when the request is plain HTTP and IsLocal reports false.
            // An HTTPS request or a local one hides it.
            var model = new RunAsAccountMappedDrivesViewModel
            {
                RunAsAccountId = id,
                ShowSecurityDisclaimer = HttpContext.Request.IsHttps==false && HttpContext.IsLocal()==false
            };

            return this.View("Index", model);
        }
        
     
    }
}
