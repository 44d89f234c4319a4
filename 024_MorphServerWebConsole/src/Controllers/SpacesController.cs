using Morph.Server.BusinessLogic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.ViewModels;

namespace Morph.Server.WebConsole.Controllers
{
    /// <summary>
    /// Allows management of Morph spaces on the server (multitenance).
    /// </summary>
    [ApiVersionNeutral]
    [Authorize(Policy = "AdminAccess")]
    public class SpacesController : BaseWebController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Morph.Server.WebConsole.Controllers.SpacesController"/> class.
        /// </summary>
        public SpacesController()
        {

        }
        
        /// <summary>
        /// Returns index page of the controller. This controller does not have any scenario action right now.
        /// </summary>
        public IActionResult Index()
        {
            // Spaces are managed across the whole server, so this page sits behind AdminAccess
            // instead of the space-context filter.
            return View();
        }
    }
}
