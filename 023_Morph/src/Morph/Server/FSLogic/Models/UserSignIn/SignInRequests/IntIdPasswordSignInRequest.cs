using System;

namespace Morph.Server.FSLogic.Models.UserSignIn.SignInRequests
{
    /// <summary>
    /// A password sign-in to the internal identity provider. The password is not sent: the client
    /// sends the hex SHA-256 of (the hex SHA-256 of the password, the request token it was given,
    /// its own seed).
    /// </summary>
    [Serializable]
    public sealed class IntIdPasswordSignInRequest : SignInRequestBase
    {
        public IntIdPasswordSignInRequest(string userName, string password, string requestToken, string clientSeed, bool keepSignedIn)
        {
            UserName = userName;
            Password = password;
            RequestToken = requestToken;
            ClientSeed = clientSeed;
            this.keepSignedIn = keepSignedIn;
        }

        private readonly bool keepSignedIn;

        public string UserName { get; }
        public string Password { get; }
        public string RequestToken { get; }
        public string ClientSeed { get; }
        public override bool KeepSignedIn => this.keepSignedIn;
    }
}
