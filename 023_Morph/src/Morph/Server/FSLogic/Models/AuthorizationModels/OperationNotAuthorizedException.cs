using System;

using Morph.Server.FSLogic;

using IAuthorizationRequirement = Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement;

namespace Morph.Server.FSLogic.Models.AuthorizationModels
{
    /// <summary>
    /// Exception to be thrown when operation is not authorized
    /// </summary>
    [Serializable]
    public partial class OperationNotAuthorizedException : AuthorizationException
    {
        /// <summary>
        /// Each entry pairs a requirement with the reason it failed; several can fail at once.
        /// </summary>
        internal Tuple<IAuthorizationRequirement, AuthorizationFailureReason>[] failures;
    }
}
