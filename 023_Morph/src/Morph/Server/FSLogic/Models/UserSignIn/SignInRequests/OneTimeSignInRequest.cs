using System;

namespace Morph.Server.FSLogic.Models.UserSignIn.SignInRequests
{
    /// <summary>
    /// A sign-in request that carries the one-time request token the client was given before it went to sign in,
    /// whatever the provider that acquired it.
    /// </summary>
    [Serializable]
    public abstract class OneTimeSignInRequest : SignInRequestBase, IHaveRequestOneTimeToken
    {
        internal string requestOneTimeToken;

        internal bool keepSignedIn;

        public string RequestOneTimeToken => this.requestOneTimeToken;

        public override bool KeepSignedIn => this.keepSignedIn;
    }
}
