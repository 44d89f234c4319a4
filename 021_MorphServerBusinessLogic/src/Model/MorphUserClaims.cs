/*
 * Defines the authenticated identity kinds as ClaimsIdentity subclasses, each building a prefixed
 * UserId that AuthSessionService compares to find all sessions of one user.
 * ClaimsIdentity.IsAuthenticated is true only for a non-empty authentication type, so the
 * authenticationType passed in decides whether the IdentityHelper methods accept the identity.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Model
{
    public abstract class MorphUserIdentityBase : ClaimsIdentity
    {
        public abstract string UserId { get; protected set; }

        /// <summary>
        /// First throws InvalidOperationException when no claim of type SessionToken exists.
        /// </summary>
        public string GetSessionToken()
        {
            return this.Claims.First(x=>x.Type == "SessionToken").Value;
        }

        public MorphUserIdentityBase(string authenticationType, IEnumerable<Claim> claims) : base(claims, authenticationType)
        {
        }
    }

    public class LocalUserIdentity : MorphUserIdentityBase
    {
        public override string UserId { get; protected set; }

        public string Login { get; }

        public LocalUserIdentity(string authenticationType, string login, IEnumerable<Claim> claims) : base(authenticationType, claims)
        {
            // Trimmed and lower-cased, so for example " Admin " and "admin" both map to
            // "local:admin".
            this.UserId = $"local:{login.Trim().ToLower()}";
            this.Login = login;
        }
    }

    public class PasswordProtectedSpaceIdentity : MorphUserIdentityBase
    {
        public override string UserId { get; protected set; }

        public string SpaceName { get; set; }

        public string SpaceNameNormalized { get; set; }

        public PasswordProtectedSpaceIdentity(string authenticationType, string spaceName) : base(authenticationType, null)
        {
            this.SpaceName = spaceName;
            this.SpaceNameNormalized = Morph.Scheduler.SpaceBaseHelper.NormalizeName(spaceName);
            // UserId is built from the normalized space name, so spellings that normalize alike
            // share one UserId.
            this.UserId = $"space:{this.SpaceNameNormalized}";
        }
    }

    public class DomainUserIdentity : MorphUserIdentityBase
    {
        public override string UserId { get; protected set; }

        public string UserDomainName { get; set; }
        public string UserSid { get; set; }
        public List<string> UserGroupsSid { get; set; } = new List<string>();

        public DomainUserIdentity(string authenticationType, string userDomainName, IEnumerable<Claim> claims) : base(authenticationType, claims)
        {
            this.UserDomainName = userDomainName;
            // Same trimming and lower-casing as LocalUserIdentity under the "domain:" prefix;
            // UserSid and the group SIDs are not set here and stay for callers to fill.
            this.UserId = $"domain:{userDomainName.Trim().ToLower()}";
        }
    }
}
