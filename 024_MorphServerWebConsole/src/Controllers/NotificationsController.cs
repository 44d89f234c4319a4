using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.BusinessLogic;
using Morph.Server.WebConsole.ViewModels;
using Microsoft.Extensions.Logging;
using Morph.Server.WebConsole.Helper;


namespace Morph.Server.WebConsole.Controllers
{
    /// <summary>
    /// User notifications controller.
    /// </summary>
    [ApiVersionNeutral]
    [Authorize(Policy = "AdminAccess")]
    public class NotificationsController : BaseWebController
    {
        /// <summary>
        /// Actions that serves the user notification panel.
        /// </summary>
        /// <returns>The user notifications panel view.</returns>
        public IActionResult Index()
        {
            // Only callers that pass the AdminAccess policy reach this page; unlike the catalog,
            // no space context is required.
            return View();
        }
    }
}
