using System;

namespace Morph.Server.FSLogic.Models.UserSignIn.SignInRequests
{
    /// <summary>
    /// A sign-in request; the sign-in service hands it to the handler whose KnownMessageType is its
    /// type. A request that keeps the user signed in opens a kept session.
    /// </summary>
    [Serializable]
    public abstract class SignInRequestBase
    {
        public virtual bool KeepSignedIn => false;
    }
}
