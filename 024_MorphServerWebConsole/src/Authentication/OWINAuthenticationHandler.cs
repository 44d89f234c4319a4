/*
 * Supplies the per-request OWIN authentication step. The handler builds a ticket for every request
 * without inspecting it, wrapping an identity that has no claims in properties that expire one day
 * after they are issued.
 */
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using Morph.Server.BusinessLogic.Services.Auth;
using System;
using System.Security.Claims;
using System.Threading.Tasks;


namespace Morph.Server.WebConsole.Authentication
{
    public class OWINAuthenticationHandler : AuthenticationHandler<OWINAuthenticationOptions>
    {
        private readonly IAuthService _authService;
        public OWINAuthenticationHandler(IAuthService authService)
        {
            _authService = authService;
        }


        private ClaimsIdentity BuildAnon()
        {
            // Because the authentication type is not null, the identity reports IsAuthenticated as
            // true even though it carries no claims.
            var identity = new ClaimsIdentity("pin");
            return identity;
        }

        protected override Task<AuthenticationTicket> AuthenticateCoreAsync()
        {
            const int EXPIRE_IN_SUCCESS_DAYS = 1;
            var authProps = new AuthenticationProperties
            {
                IssuedUtc = DateTime.UtcNow,
                ExpiresUtc = DateTime.UtcNow.AddDays(EXPIRE_IN_SUCCESS_DAYS)
            };
            return Task.FromResult(new AuthenticationTicket(BuildAnon(), authProps));
        }
    }
}
