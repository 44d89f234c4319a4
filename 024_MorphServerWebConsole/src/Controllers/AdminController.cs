/*
 * Serves the admin page; the class-level policy guards every action here.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.WebConsole.Filters;

namespace Morph.Server.WebConsole.Controllers;

[AuthorizeAccessRoles(Policy = "AdminAccess")]
public class AdminController : WebController
{
    public IActionResult Index()
    {
        return View();
    }
}
