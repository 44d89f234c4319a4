using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UserSignIn.SignInRequests
{
    /// <summary>
    /// The sign-in of an OAuth (OpenID Connect, Entra) identity provider: the authorization code its redirect
    /// brought back, with the PKCE challenge the sign-in URL was built with, the request token and the page to
    /// return to (none in the device flow).
    /// </summary>
    [Serializable]
    public sealed class OAuthSignInRequest : IdPIdSpecificSignInRequest
    {
        public OAuthSignInRequest(IdPId idPId, string requestOneTimeToken, string code, bool keepSignedIn, FSharpOption<string> returnUrl,
            IPkceCodeChallenge codeChallenge)
        {
            this.idPId = idPId;
            this.requestOneTimeToken = requestOneTimeToken;
            this.keepSignedIn = keepSignedIn;
            Code = code;
            ReturnUrl = returnUrl;
            CodeChallenge = codeChallenge;
        }

        public IdPId IdPId => this.idPId;
        public string Code { get; }
        public FSharpOption<string> ReturnUrl { get; }
        public IPkceCodeChallenge CodeChallenge { get; }
    }
}
