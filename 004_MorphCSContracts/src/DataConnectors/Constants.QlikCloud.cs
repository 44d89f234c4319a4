namespace Morph.CSContracts
{
    public static partial class Constants
    {
        public const string HttpsPrefix = "https://";

        /// <summary>
        /// The Qlik Cloud sign-in returns to http://{loopback host}:9096/qlikcloud/v1/oauth on this
        /// machine (the Google Analytics connector listens on the same port under /ga/v1/oauth).
        /// </summary>
        public const string CallbackUriPrefix = "http://";
        public const string CallbackUriSuffix = ":9096/qlikcloud/v1/oauth";

        /// <summary>
        /// Paths of a Qlik Cloud tenant's OAuth endpoints, appended to the tenant URL.
        /// </summary>
        public static class OAuth2UriSufficies
        {
            public const string PortalAuthorizationUrlSuffix = "/oauth/authorize";
            public const string PortalTokenUrlSuffix = "/oauth/token";
        }

        /// <summary>
        /// The Qlik Cloud scopes the connector asks for: the user's own access, and a refresh token.
        /// </summary>
        public static class OAuth2ScopeNames
        {
            public const string OffLine = "offline_access";
            public const string User = "user_default";
        }
    }
}
