using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;

using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Filters
{
    /// <summary>
    /// Looks for the session key in the query string first, then the header, then optionally the
    /// cookie; the first non-empty value wins.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AuthenticateByHeaderAttribute : AuthenticateByBaseAttribute, IAsyncAuthorizationFilter, IOrderedFilter
    {
        /// <summary>
        /// Off by default, so header-authenticated APIs ignore a browser cookie unless a controller
        /// opts in.
        /// </summary>
        public bool AllowFallbackToCookie { get; set; } = false;

        public Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            StringValues apiKeys;
            string apiKey = null;
            if (context.HttpContext.Request.Query.TryGetValue("X-TordaNix-Auth", out var apikey))
            {
                apiKey = apikey.FirstOrDefault();
            }
            //First we try to authenticate by the query. this is the best way because it is easier for browser to add query, instead of adding headers
            if (string.IsNullOrEmpty(apiKey)) 
            {
                //If the query did not find the API keys, we try the headers
                if (context.HttpContext.Request.Headers.TryGetValue("X-TordaNix-Auth", out apiKeys))
                {
                    //For some reason X-TordaNix-Auth can occure twice with the same values, we take the first one.
                    apiKey = apiKeys.First();
                }
            }


            // The cookie is consulted only when both the query and header gave nothing.
            if (AllowFallbackToCookie && string.IsNullOrEmpty(apiKey))
            {
                if (context.HttpContext.Request.Cookies.TryGetValue("X-TordaNix-Auth", out var apiKeyFromCookie))
                {
                    apiKey = apiKeyFromCookie;
                }
            }

            var initiatorContext = Authenticate(context, apiKey);

            //Some connectors pass the expired API key and expect that it will never be authenticated regardless of the endpoint
            //Connectors that have this behavior:
            // - Google Sheets
            // - PowerQuery
            // - Tableau
            // - Infocaptor

            if (initiatorContext.ClientDetails.features.ForceUnauthorizedForWrongSession && !string.IsNullOrEmpty(apiKey)
                && initiatorContext.UserIdentity is AnonymousUserIdentity && !DontEnforceUnauthorizedResponse(context)) {

                // we explicitely return unauthorized 
                // if the client (connector) doesn't support new session mechanism 
                context.Result = ErrorResponseBuilder.Unauthorized("Unauthorized (wrong session)");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Actions marked TreatWrongSessionAsAnonymous keep the anonymous context even for clients
        /// that need the forced 401.
        /// </summary>
        private bool DontEnforceUnauthorizedResponse(AuthorizationFilterContext context)
        {
            return context.ActionDescriptor is ControllerActionDescriptor controllerActionDescriptor &&
                   controllerActionDescriptor.MethodInfo.GetCustomAttributes(typeof(TreatWrongSessionAsAnonymousAttribute), true).Length > 0;
        }

        /// <summary>
        /// Lowest order here, so authentication runs before the cookie filter (11) and the role
        /// check (20).
        /// </summary>
        public int Order => 10;
    }
}
