using System;
using System.Collections;
using Morph.Server.FSLogic.Models.UserIdentities;

namespace Morph.Server.FSLogic.Models.UserSignIn
{
    /// <summary>
    /// What a sign-in handler approved: the user account, its identity, how the initiator
    /// authenticated, the login it used and its groups.
    /// </summary>
    [Serializable]
    public sealed class SigninApprovedData
    {
        public SigninApprovedData(UserId userId, MorphUserIdentityBase identity, InitiatorAuthentication initiatorAuthentication, SigninLogin signinLogin,
            UserGroupId[] userGroupIds)
        {
            UserId = userId;
            Identity = identity;
            InitiatorAuthentication = initiatorAuthentication;
            SigninLogin = signinLogin;
            UserGroupIds = userGroupIds;
        }

        public UserId UserId { get; }
        public MorphUserIdentityBase Identity { get; }
        public InitiatorAuthentication InitiatorAuthentication { get; }
        public SigninLogin SigninLogin { get; }
        public UserGroupId[] UserGroupIds { get; }

        public int GetHashCode(IEqualityComparer comp) => UserId.GetHashCode();

        public bool Equals(SigninApprovedData obj, IEqualityComparer comp) => obj != null && UserId.Equals(obj.UserId);
    }
}
