using System;


namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// Server-wide permission. These permissions exist regardless of identity and any assigned ownership over given resources.
    /// </summary>
    [Serializable]
    public enum ServerWideUserPermission
    {
        #pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
        /// <summary>
        /// None grants nothing.
        /// </summary>
        None = 0,
        /// <summary>
        /// This lets the user administer the whole server through the web UI, whatever space roles
        /// they have.
        /// </summary>
        ServerAdminViaWeb = 1
        #pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
    }
}
