using System;

namespace Morph.Server.FSLogic.Models.IdPIntegration
{
    /// <summary>
    /// A sign-in sent to an OAuth identity provider, kept until its callback comes (or it expires): the provider, the
    /// request token, whether the session is to be kept, and the PKCE challenge the sign-in URL was built with.
    /// </summary>
    public abstract class AuthRequestInfo
    {
        protected AuthRequestInfo(IdPId idPId, string token, DateTime expiresAt, bool keepSignedIn)
        {
            IdPId = idPId;
            Token = token;
            ExpiresAt = expiresAt;
            KeepSignedIn = keepSignedIn;
        }

        public IdPId IdPId { get; }
        public string Token { get; }
        public DateTime ExpiresAt { get; }
        public bool KeepSignedIn { get; }
        public abstract IPkceCodeChallenge CodeChallenge { get; }
        public abstract bool IsDeviceFlow { get; }
    }
}
