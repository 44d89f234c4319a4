namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// How the Gmail connector signs in: OAuth 2 or a user name and password.
    /// </summary>
    public enum GmailAuthenticationType
    {
        OAuth2,
        Basic
    }
}
