namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Interface for data connectors that support MSAL authentication.
    /// </summary>
    public interface IMsalDataConnector
    {
        /// <summary>
        /// Gets or sets the client ID.
        /// </summary>
        string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the tenant.
        /// </summary>
        string Tenant { get; set; }

        /// <summary>
        /// Gets the OAuth scopes.
        /// </summary>
        string[] Scopes { get; }

        /// <summary>
        /// Gets or sets the MSAL string.
        /// </summary>
        string MsalString { get; set; }

        /// <summary>
        /// Gets or sets the issuing date of the current session. This is used to control session expiry.
        /// </summary>
        DateTime? IssueDate { get; set; }
    }
}
