using System;
using System.Net;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// A session kept in memory only: it stays valid while it is renewed within its idle timeout,
    /// and never past its maximum duration.
    /// </summary>
    [Serializable]
    public sealed class UserInMemorySession : UserSessionBase
    {
        private readonly object sync = new object();
        private readonly DateTime maxDurationUtc;
        private readonly TimeSpan idleTimeout;
        private DateTime lastRenewal;
        private IPAddress lastActivityIp;
        private bool closed;

        public UserInMemorySession(UserSessionId sessionId, DateTime issuedOn, IPAddress signinIp, string sessionTokenHash, DateTime maxDurationUtc,
            TimeSpan idleTimeout, MorphUserIdentityBase identity, UserProtoContext userProtoContext, IEffectivePermissions effectivePermissions,
            SignInScopes signInScope)
        {
            this.sessionId = sessionId;
            this.issuedOn = issuedOn;
            this.signinIp = signinIp;
            this.sessionTokenHash = sessionTokenHash;
            this.UserIdentity = identity;
            this.claimsPrincipal = new System.Security.Claims.ClaimsPrincipal(identity);
            this.userProtoContext = userProtoContext;
            this.EffectivePermissions = effectivePermissions;
            this.signInScope = signInScope;
            this.maxDurationUtc = maxDurationUtc;
            this.idleTimeout = idleTimeout;
            this.lastRenewal = DateTime.UtcNow;
            this.lastActivityIp = signinIp;
        }

        public override IPAddress LastActivityIpAddress => lastActivityIp;

        public override DateTime ValidTillUtc
        {
            get
            {
                var idleEnd = lastRenewal.Add(idleTimeout);
                return idleEnd < maxDurationUtc ? idleEnd : maxDurationUtc;
            }
        }

        public override DateTime LastRenewal => lastRenewal;

        public override SessionState SessionState => closed ? SessionState.Closed : SessionState.Active;

        public override bool TryRenewSession(DateTime utcNow, IPAddress ipAddress)
        {
            lock (sync)
            {
                if (closed || utcNow > ValidTillUtc) return false;
                lastRenewal = utcNow;
                lastActivityIp = ipAddress ?? lastActivityIp;
                return true;
            }
        }

        public override bool IsValid => !closed && DateTime.UtcNow <= ValidTillUtc;

        public override void Close() => closed = true;
    }

    /// <summary>
    /// A session the user chose to keep signed in: it is stored in the sessions table with its
    /// <see cref="UserSessionPersistedData"/> and each renewal moves its end by its timeout.
    /// </summary>
    [Serializable]
    public sealed class UserPersistableSession : UserSessionBase
    {
        private readonly object sync = new object();
        private readonly TimeSpan sessionTimeout;
        private DateTime validTill;
        private DateTime lastRenewal;
        private IPAddress lastActivityIp;
        private bool closed;

        public UserPersistableSession(UserSessionId sessionId, DateTime issuedOn, DateTime validTill, TimeSpan sessionTimeout, IPAddress signinIp,
            string sessionTokenHash, MorphUserIdentityBase identity, UserProtoContext userProtoContext, IEffectivePermissions effectivePermissions,
            UserSessionPersistedData persistedData, SignInScopes signInScope)
        {
            this.sessionId = sessionId;
            this.issuedOn = issuedOn;
            this.signinIp = signinIp;
            this.sessionTokenHash = sessionTokenHash;
            this.UserIdentity = identity;
            this.claimsPrincipal = new System.Security.Claims.ClaimsPrincipal(identity);
            this.userProtoContext = userProtoContext;
            this.EffectivePermissions = effectivePermissions;
            this.signInScope = signInScope;
            this.validTill = validTill;
            this.sessionTimeout = sessionTimeout;
            this.lastRenewal = issuedOn;
            this.lastActivityIp = signinIp;
            PersistedData = persistedData;
        }

        public UserSessionPersistedData PersistedData { get; }

        public TimeSpan SessionTimeout => sessionTimeout;

        public override IPAddress LastActivityIpAddress => lastActivityIp;

        public override DateTime ValidTillUtc => validTill;

        public override DateTime LastRenewal => lastRenewal;

        public override SessionState SessionState => closed ? SessionState.Closed : SessionState.Active;

        public override bool TryRenewSession(DateTime utcNow, IPAddress ipAddress)
        {
            lock (sync)
            {
                if (closed || utcNow > validTill) return false;
                lastRenewal = utcNow;
                validTill = utcNow.Add(sessionTimeout);
                lastActivityIp = ipAddress ?? lastActivityIp;
                return true;
            }
        }

        public override bool IsValid => !closed && DateTime.UtcNow <= validTill;

        public override void Close() => closed = true;
    }

    /// <summary>
    /// Why a session was closed: NoMoreAccess, ByAdmin (the admin who closed it), ByUser,
    /// MultipleSessionsNotAllowed, ExternalCallback or Expired.
    /// </summary>
    [Serializable]
    public abstract class UserSessionCloseReason
    {
        public static class Tags
        {
            public const int NoMoreAccess = 0;
            public const int ByAdmin = 1;
            public const int ByUser = 2;
            public const int MultipleSessionsNotAllowed = 3;
            public const int ExternalCallback = 4;
            public const int Expired = 5;
        }

        public abstract int Tag { get; }

        private sealed class Simple : UserSessionCloseReason
        {
            private readonly int tag;
            private readonly string name;
            internal Simple(int tag, string name) { this.tag = tag; this.name = name; }
            public override int Tag => tag;
            public override string ToString() => name;
        }

        public sealed class ByAdminReason : UserSessionCloseReason
        {
            internal ByAdminReason(UserId item) { Item = item; }
            public UserId Item { get; }
            public override int Tag => Tags.ByAdmin;
            public override string ToString() => "ByAdmin " + Item;
        }

        public static UserSessionCloseReason NoMoreAccess { get; } = new Simple(Tags.NoMoreAccess, "NoMoreAccess");
        public static UserSessionCloseReason ByUser { get; } = new Simple(Tags.ByUser, "ByUser");
        public static UserSessionCloseReason MultipleSessionsNotAllowed { get; } = new Simple(Tags.MultipleSessionsNotAllowed, "MultipleSessionsNotAllowed");
        public static UserSessionCloseReason ExternalCallback { get; } = new Simple(Tags.ExternalCallback, "ExternalCallback");
        public static UserSessionCloseReason Expired { get; } = new Simple(Tags.Expired, "Expired");
        public static UserSessionCloseReason NewByAdmin(UserId admin) => new ByAdminReason(admin);
    }
}
