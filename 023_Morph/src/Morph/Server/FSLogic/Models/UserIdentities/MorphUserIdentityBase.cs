using System;

using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models.UserIdentities
{
    /// <summary>
    /// The identity a command runs as (a signed-in user, the system, a password-protected space).
    /// </summary>
    [Serializable]
    public abstract class MorphUserIdentityBase : System.Security.Claims.ClaimsIdentity, IUserIdentity
    {
        protected MorphUserIdentityBase()
        {
        }

        protected MorphUserIdentityBase(UserName userName, UserId userId, UserGroupId[] userGroupIds, IdPType authProviderType)
        {
            this.UserName = userName;
            this.UserId = userId;
            this.UserGroupIds = userGroupIds ?? Array.Empty<UserGroupId>();
            this.AuthProviderType = authProviderType;
        }

        public UserName UserName { get; protected set; }

        public UserId UserId { get; protected set; }

        public UserGroupId[] UserGroupIds { get; protected set; } = Array.Empty<UserGroupId>();

        public IdPType AuthProviderType { get; protected set; } = IdPType.Unknown;

        /// <summary>The identity provider the user signed in through.</summary>
        public IdPId IdPId { get; protected set; } = WellKnownIdPId.UnknownIdPId;

        /// <summary>
        /// An identity of this kind is made only for a signed-in account (the identity factory
        /// refuses accounts that are not verified and active) or for the system itself, so it is
        /// always an authenticated one.
        /// </summary>
        public override bool IsAuthenticated => true;

        /// <summary>
        /// The identity as the web host sees it (the request user, a claims identity of its own, which the
        /// claims principal of a session keeps as its identity): its name is the sign-in user name (empty
        /// when none is set) and its authentication type the name of the identity provider kind.
        /// </summary>
        public override string Name => this.UserName?.AsString() ?? string.Empty;

        public override string AuthenticationType => (this.AuthProviderType ?? IdPType.Unknown).ToString();

        /// <summary>
        /// The identity's claims with its name claim (the web host's callers read the user name as the
        /// ClaimTypes.Name claim).
        /// </summary>
        public override System.Collections.Generic.IEnumerable<System.Security.Claims.Claim> Claims =>
            System.Linq.Enumerable.Append(base.Claims, new System.Security.Claims.Claim(this.NameClaimType, this.Name));
    }
}
