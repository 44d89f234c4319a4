namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// How the Jira connector signs in: API key or OAuth 2 (Jira Cloud), user name and password or a personal access token (Jira Server).
    /// </summary>
    public enum JiraAuthenticationType
    {
        ApiKey,
        JiraServer,
        OAuth2,
        PersonalAccessToken
    }
}
