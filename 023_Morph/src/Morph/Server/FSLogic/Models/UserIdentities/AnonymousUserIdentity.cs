using System;

namespace Morph.Server.FSLogic.Models.UserIdentities
{
    /// <summary>
    /// The identity of a caller that did not sign in: the anonymous service user (one of the two service
    /// user kinds, beside the system user), under its user name, display name and id.
    /// </summary>
    [Serializable]
    public sealed class AnonymousUserIdentity : MorphUserIdentityBase
    {
        public AnonymousUserIdentity(UserName userName, string displayName, UserId userId, UserGroupId[] userGroupIds)
            : base(userName, userId, userGroupIds, IdPType.Anonymous)
        {
            this.DisplayName = displayName;
        }

        public string DisplayName { get; }
    }
}
