/*
 * Shared authentication step for filter attributes. It resolves the auth service and the
 * initiator-context factory from the request's services, turns an API key into an InitiatorContext
 * and publishes it on the HttpContext for the filters that run later.
 */
using Microsoft.AspNetCore.Mvc.Filters;

using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Extensions;

namespace Morph.Server.WebConsole.Filters
{
    public abstract class AuthenticateByBaseAttribute : Attribute
    {
        /// <summary>
        /// A blank key, or one that TryAuthenticateAndRenew rejects, yields an anonymous context
        /// rather than a failure, so later filters decide what the request may do.
        /// </summary>
        protected static InitiatorContext Authenticate(AuthorizationFilterContext context, string? apiKey)
        {
            var authService = context.HttpContext.RequestServices.GetRequiredService<IAuthService>();
            var initiatorContextFactory = context.HttpContext.RequestServices.GetRequiredService<IInitiatorContextFactory>();
            var details = context.HttpContext.GetRequestDetails();

            InitiatorContext initiatorContext;
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                initiatorContext = initiatorContextFactory.CreateFromAnonymousRequest(details);
            }
            else if (authService.TryAuthenticateAndRenew(apiKey, details, out var session))
            {
                initiatorContext = initiatorContextFactory.BuildFromSession(details, session);
            }
            else
            {
                initiatorContext = initiatorContextFactory.CreateFromAnonymousRequest(details);
            }

            // AuthorizeAccessRolesAttribute reads this entry under the same key. The entry and
            // User are set on every call, anonymous or not.
            context.HttpContext.Items["InitiatorContext"] = initiatorContext;
            context.HttpContext.User = initiatorContext.ClaimsPrincipal;

            return initiatorContext;
        }
    }
}
