using System;

namespace Morph.Server.FSLogic.Models.UserSignIn.SignInRequests
{
    /// <summary>
    /// A sign-in with the password of a password-protected space (the legacy space access): the
    /// user name names the space, the password is proved against the request token and the
    /// client seed. It keeps no session signed in.
    /// </summary>
    [Serializable]
    public sealed class LegacySpacePwdSignInRequest : SignInRequestBase
    {
        public LegacySpacePwdSignInRequest(string userName, string password, string requestToken, string clientSeed)
        {
            UserName = userName;
            Password = password;
            RequestToken = requestToken;
            ClientSeed = clientSeed;
        }

        public string UserName { get; }
        public string Password { get; }
        public string RequestToken { get; }
        public string ClientSeed { get; }
    }
}
