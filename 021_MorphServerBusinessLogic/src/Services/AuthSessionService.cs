/*
 * Keeps authenticated sessions in memory, keyed by their token, so they are lost when the process
 * ends. OpenSession turns a successful AuthResult into a StoredSession with a 60-minute sliding
 * timeout and a 48-hour absolute limit by default. GetSessionByKeyOrDefault returns only valid
 * sessions and, by default, extends them. Every removal, whether by user, by space, by token or by
 * the 20-second expiry sweep, goes through RemoveSession, which logs the closure.
 */
using Morph.Server.FSLogic.Events;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace Morph.Server.BusinessLogic.Services
{
    public class AuthSessionService : IAuthSessionService
    {
        public TimeSpan SessionTimeout { get; set; } = TimeSpan.FromMinutes(60);
        public TimeSpan MaximumSessionDuration { get; set; } = TimeSpan.FromHours(48);
        private Morph.Server.FSLogic.Events.EventBusPipe _log;
        private Timer _collectorTimer;

        /// <summary>
        /// Shared by request threads and the timer thread, hence the concurrent dictionary.
        /// </summary>
        ConcurrentDictionary<string, StoredSession> _sessionsInMemoryRepository = new ConcurrentDictionary<string, StoredSession>();

        public AuthSessionService(IEventBusService eventBusService)
        {
            _log = new Morph.Server.FSLogic.Events.EventBusPipe("Auth", eventBusService);
            // The first sweep runs 20 seconds after construction, and later sweeps follow every 20
            // seconds.
            _collectorTimer = new Timer(RemoveExpired, null, TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(20));
        }

        public StoredSession GetSessionByKeyOrDefault(string token, bool renew = true)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            // A session that has expired but is still in the dictionary yields null here; only the
            // sweep removes it.
            if (_sessionsInMemoryRepository.TryGetValue(token, out StoredSession session) && session.IsValid)
            {
                if (renew)
                {
                    this.Renew(session);
                }
                return session;
            }

            return null;
        }

        void Renew(StoredSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (!session.IsValid)
                throw new Exception("Session expired");

            // Extends by SessionTimeout but never past the absolute limit: with a 60-minute
            // timeout and 30 minutes left before AbsoluteExpirationUtc, ValidTillUtc becomes that
            // absolute time.
            session.ValidTillUtc = new DateTime(Math.Min(session.AbsoluteExpirationUtc.Ticks, DateTime.UtcNow.Add(SessionTimeout).Ticks));
        }

        public StoredSession OpenSession(AuthResult authResult)
        {
            if (authResult == null)
            {
                throw new ArgumentNullException(nameof(authResult));
            }
            if (authResult.IsSuccessfull == false)
            {
                throw new Exception("authresult is not successful");
            }
            StoredSession session = new StoredSession
            {
                ProviderType = authResult.ProviderType,
                Token = CryptoHelper.GenerateAuthSessionId(),
                IssuedOn = DateTime.UtcNow,
                AbsoluteExpirationUtc = DateTime.UtcNow.Add(MaximumSessionDuration),
                ValidTillUtc = DateTime.UtcNow.Add(SessionTimeout),
                Ip = authResult.UserIp,
                LinkedUser = authResult.Principal
            };

            _sessionsInMemoryRepository.TryAdd(session.Token, session);
            // Reads LinkedUser.Identity, so the AuthResult must carry a principal.
            _log.Info($"New session for '{session.LinkedUser.Identity.Name}' is started (IP={session.Ip})");
            return session;
        }

        public void CloseSessionsByUser(MorphUserIdentityBase userAccount, string reason, string exceptSessionToken = null)
        {
            if (userAccount == null)
                throw new ArgumentNullException(nameof(userAccount));

            // Every stored session's identity must be an authenticated MorphUserIdentityBase,
            // since AsUserIdentityBase throws otherwise; the session whose token equals
            // exceptSessionToken is kept.
            var sessionKeysToBeRemoved = _sessionsInMemoryRepository.Where(x =>
                    x.Value.LinkedUser.Identity.AsUserIdentityBase().UserId == userAccount.UserId &&
                    x.Value.Token != exceptSessionToken)
                    .Select(x => x.Key).ToArray();
            // Keys are collected first and removed afterwards; a key already taken by another
            // thread is skipped quietly because TryRemove fails.
            foreach (var key in sessionKeysToBeRemoved)
                this.RemoveSession(key, reason);
        }

        public void CloseSessionsForPasswordProtectedSpace(Morph.Server.FSLogic.Interfaces.IServerSpace space, string reason)
        {
            if (space == null)
                throw new ArgumentNullException(nameof(space));

            // Closes only sessions whose identity is a password-protected space identity with a
            // normalized name equal to the space's; other identity kinds are ignored.
            var sessionKeysToBeRemoved = _sessionsInMemoryRepository.Where(x =>
                    x.Value.LinkedUser.Identity is PasswordProtectedSpaceIdentity ppsi &&
                    ppsi.SpaceNameNormalized == space.NameNormalized)
                    .Select(x => x.Key).ToArray();
            foreach (var key in sessionKeysToBeRemoved)
                this.RemoveSession(key, reason);
        }

        void RemoveSession(string sessionToken, string reason)
        {
            // Logging only after a successful TryRemove keeps concurrent closes of one session
            // from logging it twice; a reason adds text such as " due to timeout".
            if (_sessionsInMemoryRepository.TryRemove(sessionToken, out var sessionRemoved))
            {
                var msg = $"Session for user '{sessionRemoved.LinkedUser.Identity.Name}' (IP={sessionRemoved.Ip}) is closed";
                if (!string.IsNullOrWhiteSpace(reason))
                    msg += " due to " + reason;
                _log.Info(msg);
            }
        }

        public void CloseBySessionToken(string sessionToken)
        {
            this.RemoveSession(sessionToken, null);
        }

        void RemoveExpired(object state)
        {
            // Any exception is discarded, so a failing pass does not end the timer callback with
            // an unhandled exception, and the next pass runs 20 seconds later.
            try
            {
                var keys = _sessionsInMemoryRepository.Where(x => x.Value.IsValid == false).Select(x => x.Key)
                    .ToArray();
                foreach (var k in keys)
                {
                    RemoveSession(k, "timeout");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
