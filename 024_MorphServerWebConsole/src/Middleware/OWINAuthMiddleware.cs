/*
 * Plugs the custom authentication handler into the OWIN pipeline. The middleware keeps the auth
 * service, and the Katana base class calls CreateHandler to get a new handler for each request.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security.Infrastructure;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.WebConsole.Authentication;
using System;


namespace Morph.Server.WebConsole.Middleware
{
    public class OWINAuthMiddleware : AuthenticationMiddleware<OWINAuthenticationOptions>
    {
        private readonly IAuthService authService;
        public OWINAuthMiddleware(OwinMiddleware nextMiddleware, OWINAuthenticationOptions authOptions, IAuthService authService) 
            : base(nextMiddleware, authOptions)
        {
            // A missing auth service fails when the middleware is constructed rather than on a
            // later request.
            this.authService = authService ?? throw new ArgumentNullException(nameof(authService));
        }

        protected override AuthenticationHandler<OWINAuthenticationOptions> CreateHandler()
            => new OWINAuthenticationHandler(authService);
    }
}
