/*
 * Keeps signed-in user sessions in a concurrent dictionary keyed by the Base64 SHA-256 hash of
 * each session token, so the raw token only goes back to the caller of OpenSession. OpenSession
 * builds either a persistable keep-signed-in session or a short in-memory one, stores it and
 * enqueues start and sign-in events, and lookups return a session only while it is valid. Every
 * close path funnels through CloseBySessionTokenHash, which removes the entry and raises the close
 * event. A 20-second timer started by the constructor closes invalid sessions as Expired, and
 * ScheduleCleanup adds an hourly timer that sends a cleanup command for persisted sessions through
 * the event bus.
 */
using System.Timers;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Interfaces.IdP;
using UserPermissions = Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.BusinessLogic.Services.IdP;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Morph.Server.BusinessLogic.Services
{
    public class UserSessionService: IUserSessionService
    {
        /// <summary>
        /// Default lifetimes: a short session is given ShortSessionTimeout (60 minutes) and an end
        /// 48 hours after opening, while keep-signed-in sessions last 14 days for a web client and
        /// 60 days otherwise, counted from the last successful login.
        /// </summary>
        public TimeSpan ShortSessionTimeout { get; set; } = TimeSpan.FromMinutes(60);
        public TimeSpan MaximumShortSessionDuration { get; set; } = TimeSpan.FromHours(48);
        public TimeSpan WebPersistedSessionTimeout { get; set; } = TimeSpan.FromDays(14);
        public TimeSpan DesktopPersistedSessionTimeout { get; set; } = TimeSpan.FromDays(60);
        /// <summary>
        /// NOTE: this configuration property may potentially be exposed to users in the near future
        /// </summary>
        public TimeSpan RemovePersistentSessionsAfterExpiration { get; set; } = TimeSpan.FromDays(14);
        
        /// <summary>
        /// non-expired sessions only
        /// </summary>
        private ConcurrentDictionary<string, UserSessionBase> _sessionsInMemoryRepository = new ConcurrentDictionary<string, UserSessionBase>();
        /// <summary>
        /// Runs RemoveExpired every 20 seconds, starting 20 seconds after construction.
        /// </summary>
        private readonly System.Threading.Timer _collectorTimer;
        
        /// <summary>
        /// this timer is to ensure the session removal occurs even in the case when Feature Set licensing if no longer available
        /// </summary>
        private System.Threading.Timer _cleanupTimer;

        private readonly IEventBusPipe<UserSessionService> _eventBusPipe;
        private readonly IInitiatorContextFactory _initiatorContextFactory;
        private readonly IIdPIntegrationProvidersManager _idpManager;

        public UserSessionService(IEventBusPipe<UserSessionService> pipe, IInitiatorContextFactory initiatorContextFactory, IIdPIntegrationProvidersManager idpManager) 
        {
            _collectorTimer = new System.Threading.Timer(RemoveExpired, null, TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(20));
            _eventBusPipe = pipe;
            _initiatorContextFactory = initiatorContextFactory;
            _idpManager = idpManager;
        }

        /// <summary>
        /// The token is hashed before lookup because only hashes are stored; an entry still present
        /// but no longer valid is reported as not found, since the collector may not have removed
        /// it yet. A null token throws rather than returning false.
        /// </summary>
        public bool TryFindSessionByToken(string token, out UserSessionBase session)
        {
            if (token == null) { throw new ArgumentNullException(nameof(token)); }
            var hash = CalculateHash(token);
            if (_sessionsInMemoryRepository.TryGetValue(hash, out var s) && s.IsValid)
            {
                session = s;
                return true;
            }

            session = null;
            return false;
        }
        
        /// <summary>
        /// The UTF-8 bytes go through SHA-256 and the 32-byte digest is Base64-encoded into a
        /// 44-character key; the same token always yields the same key, which lets
        /// TryFindSessionByToken match the hash stored by OpenSession.
        /// </summary>
        private string CalculateHash(string originalSessionToken)
        {
            if (originalSessionToken == null) { throw new ArgumentNullException(nameof(originalSessionToken)); }
            using (var sha256 = SHA256.Create())
            {
                var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(originalSessionToken));
                return Convert.ToBase64String(bytes);
            }
        }

        public Tuple<UserSessionBase, string> OpenSession(OpenUserSessionRequest openUserSessionRequest)
        {
            if (openUserSessionRequest == null)
            {
                throw new ArgumentNullException(nameof(openUserSessionRequest));
            }

            // Only the hash of this fresh random token is kept in the session; the plain token
            // leaves the service solely through the returned tuple.
            var originalSessionToken = CryptoHelper.GenerateRandomHexString(24);
            var sessionTokenHash = CalculateHash(originalSessionToken);
            UserSessionBase userSessionBase;
            if (openUserSessionRequest.KeepSignedIn)
            {
                // Keep-signed-in sessions pick the web timeout for a web user initiator and the
                // desktop timeout otherwise, and expire that long after the last successful IdP
                // login: a web client logging in at time T gets T plus 14 days by default.
                var sessionTimeout  = openUserSessionRequest.UserProtoContext.Initiator is InitiatorType.User { u.Subtype.IsWeb: true } ? this.WebPersistedSessionTimeout : this.DesktopPersistedSessionTimeout;
                var sessionData = new UserSessionPersistedData(openUserSessionRequest.SignInContext.ClientDetails.clientIp, sessionTokenHash, openUserSessionRequest.UserProtoContext, openUserSessionRequest.Identity.AuthProviderType, openUserSessionRequest.Identity.UserGroupIds, sessionTimeout, openUserSessionRequest.SignInContext.SignInScope);
                userSessionBase = new UserPersistableSession(UserSessionId.GenerateNew(), openUserSessionRequest.IdPSucceededSigninData.LastSucceededLogin
                    , openUserSessionRequest.IdPSucceededSigninData.LastSucceededLogin.Add(sessionTimeout), 
                    sessionTimeout, 
                    openUserSessionRequest.SignInContext.ClientDetails.clientIp, sessionTokenHash, openUserSessionRequest.Identity, openUserSessionRequest.UserProtoContext, openUserSessionRequest.EffectivePermissions, sessionData, openUserSessionRequest.SignInContext.SignInScope);
            }
            else
            {
                // Short sessions get an end time measured from now rather than from the login
                // time, passed together with ShortSessionTimeout; with defaults a session opened
                // at T is given T plus 48 hours.
                var maxDurationUtc = DateTime.UtcNow.Add(this.MaximumShortSessionDuration);
                userSessionBase = new UserInMemorySession(UserSessionId.GenerateNew(), 
                    openUserSessionRequest.IdPSucceededSigninData.LastSucceededLogin,
                    openUserSessionRequest.SignInContext.ClientDetails.clientIp, sessionTokenHash, maxDurationUtc,
                    this.ShortSessionTimeout,
                    openUserSessionRequest.Identity, openUserSessionRequest.UserProtoContext,
                    openUserSessionRequest.EffectivePermissions, openUserSessionRequest.SignInContext.SignInScope);
            }

            // The session is stored before the start and sign-in events are enqueued, so anything
            // reacting to those events can already find it by token hash.
            _sessionsInMemoryRepository.TryAdd(userSessionBase.SessionTokenHash, userSessionBase);
            var initiatorContext = _initiatorContextFactory.CreateFromSession(openUserSessionRequest.SignInContext.ClientDetails, userSessionBase);
            _eventBusPipe.EnqueueEvent(new UserSessionStartedEvent(userSessionBase, initiatorContext));
            _eventBusPipe.EnqueueEvent(new IdPSucceededSigninEvent(initiatorContext, openUserSessionRequest.IdPSucceededSigninData));
            return Tuple.Create(userSessionBase, originalSessionToken);
        }

        public void CloseSessionsForPasswordProtectedSpace(IServerSpace space, UserSessionCloseReason reason, InitiatorContext initiatorContext)
        {
            if(space == null) { throw new ArgumentNullException(nameof(space)); }
            // Sessions are matched by the normalized space name on their
            // PasswordProtectedSpaceIdentity; keys are copied into an array first and each is then
            // closed, so the removals do not run while the query is still enumerating.
            var userSessionIds = _sessionsInMemoryRepository
                .Where(x => x.Value.UserIdentity is PasswordProtectedSpaceIdentity identity && identity.SpaceNameNormalized == space.NameNormalized)
                .Select(x=>x.Key)
                .ToArray();
            foreach (var sessionIdx in userSessionIds)
            {
                CloseBySessionTokenHash(sessionIdx, initiatorContext, reason);
            }
        }

        /// <summary>
        /// The filter is lazy: it runs against the live dictionary each time the result is
        /// enumerated, so callers may see sessions added or removed after this call.
        /// </summary>
        public IEnumerable<UserSessionBase> GetAllActive()
        {
            return _sessionsInMemoryRepository.Where(x => x.Value.IsValid).Select(x => x.Value);
        }
        public IEnumerable<UserSessionBase> GetAllActiveForUser(UserId userId)
        {
            return _sessionsInMemoryRepository.Where(x => x.Value.IsValid && x.Value.UserIdentity.UserId.Equals(userId)).Select(x => x.Value);
        }
        
        /// <summary>
        /// Counts only valid sessions, whereas CloseByIdPId also picks up invalid entries still in
        /// the dictionary.
        /// </summary>
        public int CountActiveByIdPId(IdPId idPId)
        {
            return _sessionsInMemoryRepository.Count(x => x.Value.IsValid && x.Value.UserIdentity.IdPId.Equals(idPId));
        }

        /// <summary>
        /// A linear scan over all sessions; when no session has this id, FirstOrDefault returns the
        /// default pair whose Key is null, and the call does nothing.
        /// </summary>
        public void CloseBySessionId(InitiatorContext initiatorContext, UserSessionId userSessionId, UserSessionCloseReason reason)
        {
            var entry = _sessionsInMemoryRepository.FirstOrDefault(x => x.Value.Id.Equals(userSessionId));
            if (entry.Key != null)
            {
                CloseBySessionTokenHash(entry.Value.SessionTokenHash, initiatorContext, reason);
            }
        }

        public void CloseByIdPId(InitiatorContext initiatorContext, IdPId idPId, UserSessionCloseReason reason)
        {
            var sessionTokenHashes = _sessionsInMemoryRepository.Where(x => x.Value.UserIdentity.IdPId.Equals(idPId)).Select(x=>x.Key).ToArray();
            foreach (var t in sessionTokenHashes)
            {
                CloseBySessionTokenHash(t, initiatorContext, reason);
            }
        }

        public void CloseByUserId(InitiatorContext initiatorContext, UserId userId, UserSessionCloseReason reason)
        {
            var sessionTokenHashes = _sessionsInMemoryRepository.Where(x => x.Value.UserIdentity.UserId.Equals(userId)).Select(x=>x.Key).ToArray();
            foreach (var t in sessionTokenHashes)
            {
                CloseBySessionTokenHash(t, initiatorContext, reason);
            }
        }

        /// <summary>
        /// HasScope on each session's sign-in scope decides the match, so only this user's sessions
        /// carrying the requested scope are closed.
        /// </summary>
        public void CloseByUserIdAndScope(InitiatorContext initiatorContext, UserId userId, UserPermissions.SignInScope scope, UserSessionCloseReason reason)
        {
            var sessionTokenHashes = _sessionsInMemoryRepository.Where(x => x.Value.UserIdentity.UserId.Equals(userId) && x.Value.SignInScope.HasScope(scope)).Select(x=>x.Key).ToArray();
            foreach (var t in sessionTokenHashes)
            {
                CloseBySessionTokenHash(t, initiatorContext, reason);
            }
        }

        public void CloseByUserIdAndIdPId(InitiatorContext initiatorContext, UserId userId, IdPId idPId, UserSessionCloseReason reason)
        {
            var sessionTokenHashes = _sessionsInMemoryRepository.Where(x => x.Value.UserIdentity.UserId.Equals(userId) && x.Value.UserIdentity.IdPId.Equals(idPId)).Select(x=>x.Key).ToArray();
            foreach (var t in sessionTokenHashes)
            {
                CloseBySessionTokenHash(t, initiatorContext, reason);
            }
        }
        /// <summary>
        /// Puts a persisted session back under its token hash without raising any event; if that
        /// hash is already present, the existing entry is kept and the restored one is dropped.
        /// </summary>
        public void RestoreSession(UserPersistableSession session)
        {
            if (session == null) throw new ArgumentNullException(nameof(session));
            _sessionsInMemoryRepository.TryAdd(session.SessionTokenHash, session);
        }
        /// <summary>
        /// The first cleanup runs 15 seconds after this call, then hourly; the timer is held in a
        /// field so it is not collected while the service lives.
        /// </summary>
        public void ScheduleCleanup()
        {
            _cleanupTimer = new System.Threading.Timer(Cleanup, null, TimeSpan.FromSeconds(15), TimeSpan.FromHours(1));
        }

        public void CloseBySessionTokenHash(string sessionTokenHash, InitiatorContext initiatorContext, UserSessionCloseReason reason)
        {
            // Removal comes before the validity check, so an entry that is already invalid leaves
            // the dictionary without a close event unless the reason is Expired; a concurrent caller
            // for the same hash fails TryRemove and does nothing, so a session is closed at most once.
            if (_sessionsInMemoryRepository.TryRemove(sessionTokenHash, out var session) && (session.IsValid || reason == UserSessionCloseReason.Expired))
            {
                // Close is called before the event is enqueued, so handlers receive a session that
                // has already been closed.
                session.Close();
                _eventBusPipe.EnqueueEvent(new UserSessionClosedEvent(session, reason, initiatorContext));
            }
        }

        private void RemoveExpired(object state)
        {
            try
            {
                // Collects every invalid entry, then closes each with the Expired reason and a
                // system-module initiator, which is what lets already-invalid sessions still raise
                // a close event.
                var expiredSessions = _sessionsInMemoryRepository.Where(x => x.Value.IsValid == false).Select(x => x.Key).ToArray();
                foreach (var t in expiredSessions)
                {
                    CloseBySessionTokenHash(t, _initiatorContextFactory.ForSystemModule<UserSessionService>() , UserSessionCloseReason.Expired);
                }
            }
            catch (Exception exception)
            {
                //ignoring: need to make sure timer doesn't stop running
            }
        }

        /// <summary>
        /// Hands a CleanupSessions command carrying RemovePersistentSessionsAfterExpiration, 14
        /// days by default, to the event bus through AwaitEvent with a system-module initiator and
        /// no cancellation; any failure is swallowed so the hourly timer keeps firing.
        /// </summary>
        private void Cleanup(object state)
        {
            try
            {
                var ic = _initiatorContextFactory.ForSystemModule<UserSessionService>();
                _eventBusPipe.AwaitEvent(new CleanupSessionAwaitableCommand(ic, new CleanupSessions(RemovePersistentSessionsAfterExpiration), CancellationToken.None));
            }
            catch (Exception exception)
            {
                //ignoring: enough sessions would be removed by the internal timer anyway
            }
        }
    }
}
