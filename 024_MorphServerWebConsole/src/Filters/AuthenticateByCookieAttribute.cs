/*
 * Authenticates requests from the auth cookie through the shared base step.
 */
using Microsoft.AspNetCore.Mvc.Filters;

namespace Morph.Server.WebConsole.Filters
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AuthenticateByCookieAttribute : AuthenticateByBaseAttribute, IAsyncAuthorizationFilter, IOrderedFilter
    {
        public Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            var apiKey = string.Empty;
            // When the cookie is missing, TryGetValue sets apiKey to null, which Authenticate
            // treats as anonymous.
            context.HttpContext.Request.Cookies.TryGetValue("X-TordaNix-Auth", out apiKey);

            Authenticate(context, apiKey);

            return Task.CompletedTask;
        }

        /// <summary>
        /// With Order 11, this filter runs after header authentication (10) and before role
        /// authorization (20).
        /// </summary>
        public int Order => 11;
    }
}
