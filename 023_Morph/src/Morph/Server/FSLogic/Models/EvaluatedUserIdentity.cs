using System;
using System.Security.Claims;

using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Represents fully evaluated user identity and related information
    /// </summary>
    [Serializable]
    public class EvaluatedUserIdentity
    {
        /// <summary>
        /// Keeps the identity, its effective permissions and the claims principal side by side in
        /// one object.
        /// </summary>
        internal MorphUserIdentityBase userIdentity;

        internal IEffectivePermissions effectivePermissions;

        internal ClaimsPrincipal claimsPrincipal;

        internal EvaluatedUserIdentity()
        {
        }

        /// <summary>
        /// The claims principal is the identity itself as the web host sees it (the request user).
        /// </summary>
        public EvaluatedUserIdentity(MorphUserIdentityBase userIdentity, IEffectivePermissions effectivePermissions)
        {
            this.userIdentity = userIdentity;
            this.effectivePermissions = effectivePermissions;
            this.claimsPrincipal = new ClaimsPrincipal(userIdentity);
        }
    }
}
