/*
 * Renders the notifications settings page, setting its title before the default view is returned,
 * only for callers meeting the AdminAccess policy.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Morph.Server.WebConsole.Controllers
{
    [Authorize(Policy="AdminAccess")]
    [ApiVersionNeutral]
    public class MailController : BaseWebController
    {
 
        public IActionResult Index()
        {
            ViewData["Title"] = "Notifications settings";
           
            return View();
        }
    }
}
