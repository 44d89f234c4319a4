using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services;

namespace Morph.Server.WebConsole.Controllers;

public class StatusPageController : Controller
{
    /// <summary>
    /// See <see cref="BusinessLogic.Services.IGlobalServerStatusService"/>
    /// </summary>
    /// <param name="globalServerStatusService"></param>
    /// <returns></returns>
    public IActionResult Index([FromServices] IGlobalServerStatusService globalServerStatusService)
    {
        // Always return "503 Service Unavailable"
        Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
        return View();
    }
}
