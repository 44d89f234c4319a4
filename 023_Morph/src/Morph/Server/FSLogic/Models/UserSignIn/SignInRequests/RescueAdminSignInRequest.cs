using System;

namespace Morph.Server.FSLogic.Models.UserSignIn.SignInRequests
{
    /// <summary>
    /// The administrator rescue sign-in: the rescue token the rescue route gave the local caller, and the request
    /// token that caller started it with.
    /// </summary>
    [Serializable]
    public sealed class RescueAdminSignInRequest : SignInRequestBase
    {
        public RescueAdminSignInRequest(string rescueToken, string requestToken)
        {
            RescueToken = rescueToken;
            RequestToken = requestToken;
        }

        public string RescueToken { get; }
        public string RequestToken { get; }
    }
}
