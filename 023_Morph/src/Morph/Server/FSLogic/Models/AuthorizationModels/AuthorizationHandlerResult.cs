using System;

using Microsoft.FSharp.Collections;

namespace Morph.Server.FSLogic.Models.AuthorizationModels
{
    /// <summary>
    /// What one handler decided: the requirements it authorized and those it denied, each with its
    /// reason, in the order it evaluated them. Requirements it found not applicable are in neither list.
    /// </summary>
    [Serializable]
    public sealed class AuthorizationHandlerResult
    {
        public AuthorizationHandlerResult(FSharpList<IAuthorizationRequirement> succeeded, FSharpList<Tuple<IAuthorizationRequirement, AuthorizationFailureReason>> failed)
        {
            this.Succeeded = succeeded ?? FSharpList<IAuthorizationRequirement>.Empty;
            this.Failed = failed ?? FSharpList<Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>.Empty;
        }

        public FSharpList<IAuthorizationRequirement> Succeeded { get; }

        public FSharpList<Tuple<IAuthorizationRequirement, AuthorizationFailureReason>> Failed { get; }
    }
}
