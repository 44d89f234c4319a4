/*
 * Authenticates requests by session token and signs users in through per-type providers. Both Try
 * methods look up the session through the user session service; only the renew variant also
 * refreshes it with the caller's IP. Sign-in first checks the request token, then asks the
 * provider for the given type, and opens a session only on a successful result. Logout closes the
 * session whose token is carried in the principal.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.FSLogic.Models;
using System.Net;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Carries the caller's IP address, which is passed to the session when it is renewed.
    /// </summary>
    public class SessionRenewContext
    {
        public IPAddress IpAddress { get; }

        public SessionRenewContext(IPAddress ipAddress)
        {
            IpAddress = ipAddress;
        }
    }
    public class AuthService : IAuthService
    {
        private readonly IUserSessionService _userSessionService;
        private readonly IAuthProviderFactory _authProviderFactory;
        private readonly IRequestTokenService _nonceService;

        public AuthService(IUserSessionService userSessionService, IAuthProviderFactory authProviderFactory, IRequestTokenService nonceService)
        {
            _userSessionService = userSessionService;
            _authProviderFactory = authProviderFactory;
            _nonceService = nonceService;
        }

        public bool TryAuthenticateAndRenew(string sessionKey, SessionRenewContext sessionRenewContext, 
            out CurrentAuthenticatedUser currentAuthenticatedUser)
        {
            // A null context is rejected before the lookup, so the call fails even when the token
            // is unknown.
            if (sessionRenewContext == null)
                throw new ArgumentNullException(nameof(sessionRenewContext));

            if (_userSessionService.TryFindSessionByToken(sessionKey, out var sesion))
            {
                sesion.Renew(sessionRenewContext.IpAddress);
                currentAuthenticatedUser = new CurrentAuthenticatedUser(sesion.LinkedUser);
                return true;
            }

            // On failure the out value is null, so callers must check the return value before
            // using it.
            currentAuthenticatedUser = null;
            return false;
        }

        public bool TryAuthenticateOnly(string sessionKey, out CurrentAuthenticatedUser currentAuthenticatedUser)
        {
            if (_userSessionService.TryFindSessionByToken(sessionKey, out var sesion))
            {
                currentAuthenticatedUser = new CurrentAuthenticatedUser(sesion.LinkedUser);
                return true;
            }

            currentAuthenticatedUser = null;
            return false;
        }

        public void Logout(ClaimsPrincipal principal, InitiatorContext initiatorContext)
        {
            // Principals that are not authenticated are skipped, so logging out without a session
            // does nothing.
            if (principal.Identity.IsAuthenticated)
            {
                string sessionToken = principal.GetProtoIdentity().GetSessionToken();
                _userSessionService.CloseBySessionToken(sessionToken, initiatorContext, logoutReason: "user logout");
            }
        }


        public Task<SigninResult> SignInAsync(AuthProviderType providerType, AuthenticateRequestBase data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // The request token is checked before any provider runs, so an invalid token fails
            // without credentials being examined.
            if (!_nonceService.CheckAndRepay(data.RequestToken))
                throw new UnauthorizedException("Request token is not valid");

            var provider = _authProviderFactory.GetProvider(providerType);
            var authResult = provider.Authenticate(data);

            // A null result and any non-success result end in the same exception, so the caller
            // cannot tell which case occurred.
            if (authResult == null)
                throw new UnauthorizedException("Wrong credentials");

            if (authResult is AuthResult.Successfull success)
            {
                var session = _userSessionService.OpenSession(success);
                // The task is already complete when returned, because nothing in this method
                // awaits.
                return Task.FromResult(new SigninResult { Token = session.SessionToken, Succeeded = true});
            }

            throw new UnauthorizedException("Wrong credentials");
        }
    }
}
