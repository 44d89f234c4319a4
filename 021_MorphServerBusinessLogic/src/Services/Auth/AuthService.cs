/*
 * Authenticates requests by session token through the user session service, and closes the
 * caller's session on logout. There are two lookups: one requires a valid session, may renew it
 * and publishes a renewal event. The other accepts whatever session the token resolves to. Both
 * report success through a bool and hand the session back through an out parameter.
 */
using System;
using System.Security.Claims;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserSignIn;
using OptionExt = Morph.FSContracts.OptionExt;

namespace Morph.Server.BusinessLogic.Services.Auth
{
    public class AuthService : IAuthService
    {
        private readonly IUserSessionService _userSessionService;
        private readonly IEventBusPipe<AuthService> _eventBusPipe;
        private readonly IInitiatorContextFactory _initiatorContextFactory;

        public AuthService(IUserSessionService userSessionService, IEventBusPipe<AuthService> eventBusPipe,
            IInitiatorContextFactory initiatorContextFactory)
        {
            _userSessionService = userSessionService;
            _eventBusPipe = eventBusPipe;
            _initiatorContextFactory = initiatorContextFactory;
        }

        /// <summary>
        /// A null request details object is rejected before any lookup. Renewal is tried with the
        /// current UTC time and the client IP. The renewed event is queued only when
        /// TryRenewSession reports a renewal, but any valid session is returned either way, so a
        /// session that needs no renewal still authenticates.
        /// </summary>
        public bool TryAuthenticateAndRenew(string sessionKey, HttpRequestDetails httpRequestDetails, out UserSessionBase userSession)
        {
            if (httpRequestDetails is null) throw new ArgumentNullException(nameof(httpRequestDetails));
            // Assigned before the lookup so the out parameter is set on every return path,
            // including the false one.
            userSession = default;
            if (_userSessionService.TryFindSessionByToken(sessionKey, out var foundUserSession) && foundUserSession.IsValid)
            {
                if (foundUserSession.TryRenewSession(DateTime.UtcNow, httpRequestDetails.ClientRequestIp))
                {
                    // The event is attributed to this service as a system module rather than to
                    // the user who owns the session.
                    _eventBusPipe.EnqueueEvent(new UserSessionRenewedEvent(foundUserSession,
                        _initiatorContextFactory.ForSystemModule<AuthService>()));
                }
                userSession = foundUserSession;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the renewing variant, this does no IsValid check and no renewal; the session is
        /// returned exactly as found.
        /// </summary>
        public bool TryAuthenticateOnly(string sessionKey, out UserSessionBase currentAuthenticatedSession)
        {
            if (_userSessionService.TryFindSessionByToken(sessionKey, out var userSession))
            {
                currentAuthenticatedSession = userSession;
                return true;
            }
            currentAuthenticatedSession = null;
            return false;
        }

        public void Logout(InitiatorContext initiatorContext)
        {
            // When the context carries no session id, nothing is closed and no error is raised.
            if (OptionExt.IsSome(initiatorContext.UserSessionId))
            {
                _userSessionService.CloseBySessionId(initiatorContext, initiatorContext.UserSessionId.Value, UserSessionCloseReason.ByUser);
            }
        }
    }
}
