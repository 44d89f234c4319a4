using System;
using Google.Apis.Auth.OAuth2.Responses;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// A Google connector was asked for its credentials before access was ever granted to it.
    /// </summary>
    public sealed class ApplicationNotAuthorisedException : Exception
    {
        public ApplicationNotAuthorisedException()
            : base("The connector is not authorized to access the Google account. Authorize it in the connector settings first.")
        {
        }
    }

    /// <summary>
    /// Google refused the stored token while the connector still counted as authorized; the token
    /// error is kept as InnerException.
    /// </summary>
    public sealed class GoogleOAuthError : Exception
    {
        public GoogleOAuthError(TokenResponseException inner)
            : base("Google refused the connector's token: " + (inner.Error?.ErrorDescription ?? inner.Message), inner)
        {
        }
    }

    /// <summary>
    /// Removing access failed because the stored token could no longer be refreshed; the token error
    /// is kept as InnerException.
    /// </summary>
    public sealed class OAuthRefreshUnauthorised : Exception
    {
        public OAuthRefreshUnauthorised(TokenResponseException inner)
            : base("The connector's Google token could not be refreshed: " + (inner.Error?.ErrorDescription ?? inner.Message), inner)
        {
        }
    }
}
