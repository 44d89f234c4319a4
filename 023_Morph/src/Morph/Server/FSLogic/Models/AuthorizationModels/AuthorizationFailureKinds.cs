using System;

namespace Morph.Server.FSLogic.Models.AuthorizationModels
{
    /// <summary>
    /// The requirement was denied because the space feature it needs is switched off.
    /// </summary>
    [Serializable]
    public class AuthorizationFailureFeatureDisabled : AuthorizationFailureReason
    {
        public AuthorizationFailureFeatureDisabled(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// No handler authorized the requirement (every handler answered NotApplicable).
    /// </summary>
    [Serializable]
    public class AuthorizationFailureNotMetReason : AuthorizationFailureReason
    {
        public AuthorizationFailureNotMetReason(string message) : base(message)
        {
        }
    }
}
