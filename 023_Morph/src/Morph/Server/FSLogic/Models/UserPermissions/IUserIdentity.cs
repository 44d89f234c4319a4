namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// A generic interface for all types of user identities stored in the system at runtime.
    /// </summary>
    public interface IUserIdentity
    {
        /// <summary>
        /// Gets the "user name" which is used to sign in, for example: 'Morph\Developer' or an email address.
        /// <br></br>
        /// NOTE: this user name may or may not be bound to a <see cref="UserId"/>.
        /// <br></br>
        /// For external identity providers, it will be bound to Morph internal identity.
        /// For local users, there might be anonymous users from web tasks, not bound to any identity, that can provide their names.
        /// </summary>
        /// 
        #region Properties



        /// <summary>
        /// the unique name of user in tenant (system/morph login or email)
        /// </summary>
        UserName UserName { get; }
        /// <summary>
        /// persistent user id referring to identity or identity group in tenant (e.g. morph-user-1).
        /// Might not exist for external users that have never been assigned any permissions.
        /// </summary>
        UserId UserId { get; }

        /// <summary>
        /// Unique persistent user group id referring to current identity group
         /// </summary>
        UserGroupId[] UserGroupIds { get; }

        #endregion Properties

        /// <summary>
        /// Is this an OpenIdDong only user or an SQL-based one?
        /// </summary>
        IdPType AuthProviderType { get; }
    }
}
