namespace Morph.Server.FSLogic.Models.UserIdentities
{
    using System;

    /// <summary>
    /// Represents a system user identity.
    /// </summary>
    [Serializable]
    public sealed class SystemUserIdentity : MorphUserIdentityBase
    {
        #region Private Data Members

        /// <summary>
        /// This is a flags value for the system identity.
        /// </summary>
        internal int SystemIdentityFlags;

        #endregion Private Data Members

        /// <summary>
        /// The system service user, under its user name, display name and id (no identity provider
        /// signs it in).
        /// </summary>
        public SystemUserIdentity(UserName userName, string displayName, UserId userId, UserGroupId[] userGroupIds)
            : base(userName, userId, userGroupIds, IdPType.Unknown)
        {
            this.DisplayName = displayName;
        }

        public string DisplayName { get; }
    }
}
