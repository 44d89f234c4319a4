/*
 * Enforces admin policies on controller actions after authentication has run. It reads the
 * InitiatorContext that the authentication filters left in HttpContext.Items and asks
 * IAuthorizationService to evaluate the named policy. On failure it sets a result that
 * short-circuits the action. Controllers marked for cookie authentication get a login redirect or
 * a 403 error view, and all others get an unauthorized or forbidden API error.
 */
using System.Security.Principal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;

using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Authentication;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Filters
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AuthorizeAccessRolesAttribute : Attribute, IAsyncAuthorizationFilter, IOrderedFilter
    {
        /// <summary>
        /// Only "AdminAccess" and "RescueAdminAccess" are evaluated. A null Policy lets every
        /// request through. Any other string is never satisfied and always produces the failure
        /// result unless the action carries AllowNonAdminAccess.
        /// </summary>
        public string? Policy { get; set; }

        /// <summary>
        /// Looks at the action method itself (including attributes inherited through overrides),
        /// not at its controller.
        /// </summary>
        private bool SkipCheck(AuthorizationFilterContext context)
        {
            return context.ActionDescriptor is ControllerActionDescriptor actionDescriptor &&
                    actionDescriptor.MethodInfo.GetCustomAttributes(typeof(AllowNonAdminAccessAttribute), true).Length > 0;
        }

        /// <summary>
        /// Looks at the controller class, not the action, to choose between web-page and API-style
        /// failure results.
        /// </summary>
        private bool IsWebSiteScheme(AuthorizationFilterContext context)
        {
            var controllerActionDescriptor = context.ActionDescriptor as ControllerActionDescriptor;
            return controllerActionDescriptor != null &&
                   controllerActionDescriptor.ControllerTypeInfo.GetCustomAttributes(typeof(AuthenticateByCookieAttribute), true).Length > 0;
        }

        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            // This is null when no authentication filter ran. The null is then passed to the
            // policy evaluation, and ComposeResult falls through to the forbidden branch.
            var initiatorContext = context.HttpContext.Items["InitiatorContext"] as InitiatorContext;

            var authorizationService = context.HttpContext.RequestServices.GetRequiredService<IAuthorizationService>();

            if (Policy != null)
            {
                var skip = SkipCheck(context);
                // The checks run in sequence, and a success in any earlier step sets skip, which
                // stops the later ones.
                if(!skip && Policy == "AdminAccess")
                {
                    var result = await authorizationService.AuthorizeAsync(initiatorContext, Morph.Server.FSLogic.Authorization.Operations.Policy.AdminAccess, CancellationToken.None);
                    skip = result.Succeeded;
                }

                if (!skip && Policy == "RescueAdminAccess")
                {
                    var result = await authorizationService.AuthorizeAsync(initiatorContext, Morph.Server.FSLogic.Authorization.Operations.Policy.AdminAccessViaMonitor, CancellationToken.None);
                    skip = result.Succeeded;
                }

                if (!skip)
                {
                    ComposeResult(context, initiatorContext);
                }
            }
        }

        private void ComposeResult(AuthorizationFilterContext context, InitiatorContext? initiatorContext)
        {
            if (IsWebSiteScheme(context))
            {
                // Anonymous visitors are sent to the login page with their path escaped. For
                // example, /projects becomes returnUrl=%2Fprojects.
                if (initiatorContext != null && IdentityHelper.IsAnonymous(initiatorContext!.ClaimsPrincipal.Identity))
                {
                    var path = context.HttpContext.Request.Path;

                    context.Result = new RedirectResult($"/account/login?returnUrl={Uri.EscapeDataString(path)}");
                }
                else
                {
                    var viewResult = new ViewResult
                    {
                        ViewName = "Views/StatusCode/Error.cshtml",
                        StatusCode = StatusCodes.Status403Forbidden
                    };

                    context.Result = viewResult;
                }
            }
            else
            {
                // A caller who is not signed in gets unauthorized, while a signed-in caller who
                // lacks the policy gets forbidden.
                if (initiatorContext != null && IdentityHelper.IsAnonymous(initiatorContext!.ClaimsPrincipal.Identity))
                {
                    context.Result = ErrorResponseBuilder.Unauthorized("Unauthorized");
                }
                else
                {
                    context.Result = ErrorResponseBuilder.Forbidden("Accessing to this resource is forbidden.");
                }
            }
        }

        /// <summary>
        /// Order 20 runs this after both authentication filters, so the InitiatorContext entry is
        /// already set.
        /// </summary>
        public int Order => 20;
    }
}
