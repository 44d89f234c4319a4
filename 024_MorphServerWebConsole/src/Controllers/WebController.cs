using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.WebConsole.Filters;

namespace Morph.Server.WebConsole.Controllers;

/// <summary>
/// Every console controller deriving from this gets the web error filter and cookie authentication.
/// </summary>
[ServiceFilter(typeof(WebErrorFilterAttribute))]
[AuthenticateByCookie]
public class WebController : Controller
{
    /// <summary>
    /// Change standard behaviour: if user is authenticated, then show "Access denied" status code.
    /// </summary>
    /// <returns></returns>
    protected new IActionResult Challenge()
    {
        // An authenticated user who lacks rights gets 403 rather than a login redirect; only
        // anonymous users are challenged with the cookie scheme.
        if (!IdentityHelper.IsAnonymous(User.Identity))
            return StatusCode(StatusCodes.Status403Forbidden);

        return base.Challenge("cookie");
    }
}
