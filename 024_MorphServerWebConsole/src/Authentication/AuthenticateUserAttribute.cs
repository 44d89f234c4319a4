/*
 * Resolves the caller's identity before each action runs. It first resets the per-request user
 * context to defaults using the remote IP address, then looks for a token: a query-string value
 * wins, otherwise the header, otherwise the cookie of the same name. A non-empty token goes to the
 * auth service; on success the context's user is replaced, and on failure the defaults stay. The
 * action always runs afterwards, so this filter never rejects a request itself.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Filters;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Config.Items;

namespace Morph.Server.WebConsole.Authentication
{
    public class AuthenticateUserAttribute : IAsyncActionFilter, IOrderedFilter
    {
        private readonly CurrentUserContext currentUserContext;
        private readonly IAuthService authService;

        public AuthenticateUserAttribute(
            CurrentUserContext currentUserContext,
            IAuthService authService)
        {
            this.currentUserContext = currentUserContext;
            this.authService = authService;
        }

        /// <summary>
        /// A negative order runs this filter before filters left at the default order of 0.
        /// </summary>
        public int Order => -10;

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            currentUserContext.SetDefaults(context?.HttpContext.Connection.RemoteIpAddress);
            var tokenFilterDefaults = context?.HttpContext?.Request?.Headers[AuthOptions.ApiKeyHeaderName];
            // A missing or empty header falls back to the cookie, whose string value converts
            // implicitly to StringValues.
            if (tokenFilterDefaults?.Count < 1 || tokenFilterDefaults == null)
            {
                tokenFilterDefaults = context?.HttpContext?.Request?.Cookies[AuthOptions.SiteCookieName];
            }
            string auth = null;
            // The query value is read first, so it takes precedence over both the header and the
            // cookie.
            if (context.HttpContext.Request.Query.TryGetValue(AuthOptions.ApiKeyHeaderName, out var list))
            {
                auth = list.FirstOrDefault();
            }
            // This is used only when the query gave nothing; Any guards against an empty header or
            // cookie value set.
            if (tokenFilterDefaults.HasValue && auth == null && tokenFilterDefaults.Value.Any())
            {
                auth = tokenFilterDefaults.Value.First();
            }
            if (!string.IsNullOrEmpty(auth))
            {
                string token = auth;
                if (authService.TryAuthenticate(token, out var user))
                {
                    currentUserContext.Replace(user);
                }
            }
            await next();
        }
    }
}
