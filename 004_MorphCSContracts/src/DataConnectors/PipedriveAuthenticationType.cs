namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// How the Pipedrive connector signs in: an API key or OAuth 2.
    /// </summary>
    public enum PipedriveAuthenticationType
    {
        ApiKey,
        OAuth2
    }
}
