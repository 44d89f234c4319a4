using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Describes a type of cache
    /// </summary>
    [Serializable]
    public enum RepositoryCachingScopeKind
    {
        /// <summary>
        /// The value is a cache intended for providing shared objects among requests
        /// </summary>
        SharedOnly = 0,
        /// <summary>
        /// The value is a cache intended for providing objects per user request
        /// </summary>
        ForUser,
        /// <summary>
        /// The value is a cache of one session: the agent fetches it for every request and never
        /// stores it
        /// </summary>
        Session,
        /// <summary>
        /// The per-user cache under the name the in-process repository service reads (its connectors are
        /// projected through the user's credential capsules)
        /// </summary>
        ProjectedUserScope = ForUser
    }
}
