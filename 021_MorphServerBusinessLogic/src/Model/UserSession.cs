/*
 * Session records: AnonymousSession marks a caller without a login, while StoredSession is what
 * AuthSessionService keeps per token, with a sliding and an absolute expiry.
 */
using System;
using System.Security.Claims;

namespace Morph.Server.BusinessLogic.Model
{
    public class UserSessionBase
    {
        public string Ip { get; set; }
    }

    public class AnonymousSession : UserSessionBase
    {

    }

    public class StoredSession : UserSessionBase
    {
        public string Token { get; set; }

        public Guid SessionGuid { get; }

        public DateTime IssuedOn { get; set; }

        public DateTime AbsoluteExpirationUtc { get; set; }

        public DateTime ValidTillUtc { get; set; }

        public AuthProviderType ProviderType { get; set; }

        public ClaimsPrincipal LinkedUser { get; set; }

        /// <summary>
        /// Both limits must lie ahead: ValidTillUtc slides forward on each renewal, while Renew
        /// never changes AbsoluteExpirationUtc.
        /// </summary>
        public bool IsValid => ValidTillUtc > DateTime.UtcNow && AbsoluteExpirationUtc > DateTime.UtcNow;

        public StoredSession()
        {
            this.SessionGuid = Guid.NewGuid();
        }
    }
}
