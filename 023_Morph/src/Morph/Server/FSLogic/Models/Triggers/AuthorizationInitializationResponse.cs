using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// The start of a gateway push trigger's authorization: the URL the user opens to authorize the connection and
    /// when that URL expires (an F# record).
    /// </summary>
    [Serializable]
    public sealed class AuthorizationInitializationResponse
    {
        public AuthorizationInitializationResponse(string url, DateTime expiresAtUtc)
        {
            this.Url = url;
            this.ExpiresAtUtc = expiresAtUtc;
        }

        public string Url { get; }

        public DateTime ExpiresAtUtc { get; }
    }
}
