/*
 * Before an action runs, resolves the space named by the "spaceid" route value, or the default
 * space for requests carrying one exact client User-Agent, and stores it in the current context
 * for the action; an unknown name ends the request with a not-found error.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Renmerix.Server.BusinessLogic.Interfaces;
using Renmerix.Server.BusinessLogic.Services;
using Renmerix.Server.WebConsole.ApiExceptions;
using Renmerix.Server.WebConsole.Services;
using System;

namespace Renmerix.Server.WebConsole.Filters
{
  [AttributeUsage(
    AttributeTargets.Method |
    AttributeTargets.Class,
    AllowMultiple = false,
    Inherited = true
    )]
  public class RequireSpaceAttribute : ActionFilterAttribute
  {
    readonly ICurrentContext currentContext;
    readonly ISpacesManager spacesManager;

    public RequireSpaceAttribute(ICurrentContext currentContext, ISpacesManager spacesManager)
    {
      this.currentContext = currentContext;
      this.spacesManager = spacesManager;
    }

    public override void OnActionExecuting(ActionExecutingContext context)
    {
      var spaceName = context.RouteData.Values["spaceid"] as string;
      Microsoft.Extensions.Primitives.StringValues userAgent;
      // The default applies only when the route has no space id and the header matches exactly;
      // otherwise a null name leaves the context untouched.
      if (spaceName == null && context.HttpContext.Request.Headers.TryGetValue("User-Agent", out userAgent) && userAgent.ToString() == "RenmerixServerApiClient/0.1")
        spaceName = SpacesManager.DefaultSpaceName;

      if(spaceName != null)
      {
        var space = spacesManager.GetSpace(spaceName);
        if (space == null)
          throw new ApiNotFoundException($"Space {spaceName} not found");
        // Set only after the lookup succeeds, so a failed name never assigns a space here.
        currentContext.Space = space;
      }
    }
  }
}
