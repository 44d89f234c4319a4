namespace Morph.Server.FSLogic.Models.UserSignIn.SignInRequests
{
    using System;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// A request to sign-in using even a non-exact identity provider.
    /// <br></br>
    /// Compared to <see cref="OneTimeSignInRequest"/> that does not know anything about the
    /// exact provider used to acquire the token.
    /// </summary>
    [Serializable]
    public abstract class IdPIdSpecificSignInRequest : OneTimeSignInRequest
    {
        #pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
        /// <summary>
        /// This names the provider that should check the token.
        /// </summary>
        internal IdPId idPId;
        #pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
    }
}
