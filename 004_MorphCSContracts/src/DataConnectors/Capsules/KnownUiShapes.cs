namespace Morph.CSContracts.DataConnectors.Capsules
{
    /// <summary>
    /// Canonical opaque auth-shape tokens. A connector reports one of these (or its own) from
    /// <see cref="IDataConnectorCapsuleRouter.ComputeAuthShapeFingerprint"/>. The values are
    /// compared as opaque strings.
    /// </summary>
    public static class KnownUiShapes
    {
        /// <summary>Username and password (IMAP/SMTP, etc.).</summary>
        public const string UsernamePassword = "creds-username-password";

        /// <summary>API key.</summary>
        public const string ApiKey = "creds-api-key";

        /// <summary>
        /// OAuth2/MSAL authorization code flow.
        /// </summary>
        public const string MsalOauth = "msal-oauth2";
    }
}
