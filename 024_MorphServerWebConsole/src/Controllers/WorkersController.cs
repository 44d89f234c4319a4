using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.ViewModels;

namespace Morph.Server.WebConsole.Controllers
{
    /// <summary>
    /// Admin controller for workers.
    /// </summary>
    [ApiVersionNeutral]
    [Authorize(Policy = "AdminAccess")]
    public class WorkersController : BaseWebController
    {
        /// <summary>
        /// Returns index page of the controller. This controller does not have any scenario action right now.
        /// </summary>
        public IActionResult Index()
        {
            // Only callers that pass the AdminAccess policy can open the worker page.
            return View();
        }
    }
}
