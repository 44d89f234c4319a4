using System;
using System.Security.Claims;

namespace Morph.Server.FSLogic.Models.UserSignIn.SignInRequests
{
    /// <summary>
    /// A sign-in as the Windows user the request authenticated (the principal of the Windows scheme), through the
    /// identity provider it names, with the request token the client was given.
    /// </summary>
    [Serializable]
    public sealed class WindowPrincipalSignInRequest : SignInRequestBase
    {
        private readonly bool keepSignedIn;

        public WindowPrincipalSignInRequest(IdPId idPId, ClaimsPrincipal principal, string requestToken, bool keepSignedIn)
        {
            IdPId = idPId;
            Principal = principal;
            RequestToken = requestToken;
            this.keepSignedIn = keepSignedIn;
        }

        public IdPId IdPId { get; }
        public ClaimsPrincipal Principal { get; }
        public string RequestToken { get; }
        public override bool KeepSignedIn => this.keepSignedIn;
    }
}
