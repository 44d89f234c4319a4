/*
 * Renders the run-as account pages for requests that meet the AdminAccess policy: a list page with
 * no model, a create page, and an edit page for one account id. The create and edit actions both
 * hide the spaces selector. Both pass a view model whose disclaimer flag uses the same HTTPS and
 * locality check.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.ViewModels;
using Newtonsoft.Json;

namespace Morph.Server.WebConsole.Controllers
{
    [ApiVersionNeutral]
    [Authorize(Policy = "AdminAccess")]
    public class RunAsAccountsController : BaseWebController
    {
  
        /// <summary>
        /// Renders the action's default view with no model and sets no ViewBag flag.
        /// </summary>
        public IActionResult Index()
        {
            return this.View();
        }

        public IActionResult Create()
        {
            this.ViewBag.HideSpacesSelector = true;

            var model = new RunAsAccountCreateViewModel
            {
                ShowSecurityDisclaimer = HttpContext.Request.IsHttps == false && HttpContext.IsLocal() == false
            };

            return this.View("RunAsAccountCreate", model);
        }
        /// <summary>
        /// An id that does not parse binds as Guid.Empty and is passed on unchanged.
        /// </summary>
        public IActionResult Edit(Guid id)
        {
            this.ViewBag.HideSpacesSelector = true;

            // EditMode is set explicitly because this model otherwise defaults to Create.
            var model = new RunAsAccountEditViewModel
            {
                EditMode = EditMode.Edit,
                RunAsAccountId = id,
                ShowSecurityDisclaimer = HttpContext.Request.IsHttps == false && HttpContext.IsLocal() == false
            };

            return this.View("RunAsAccountEdit", model);
        }
    }
}
