/*
 * Base for MVC controllers that authenticate with the "cookie" scheme and route errors through
 * WebErrorFilterAttribute.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.WebConsole.Filters;

namespace Morph.Server.WebConsole.Controllers
{
    [ServiceFilter(typeof(WebErrorFilterAttribute))]
    [Authorize(AuthenticationSchemes = "cookie")]
    public class BaseWebController : Controller
    {
        /// <summary>
        /// Hides Controller.Challenge(). A signed-in user who lacks access gets 403 rather than
        /// another sign-in challenge, and an anonymous user is challenged on the cookie scheme.
        /// </summary>
        protected IActionResult Challenge()
        {
            if (User?.Identity?.IsAuthenticated == true)
            {
                return StatusCode(StatusCodes.Status403Forbidden);
            }

            return base.Challenge("cookie");
        }
    }
}
