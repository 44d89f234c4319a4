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
    }
}
