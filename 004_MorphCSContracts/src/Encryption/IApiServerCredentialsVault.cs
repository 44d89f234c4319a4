namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// Interface for accessing API server credentials from the vault.
    /// </summary>
    public interface IApiServerCredentialsVault
    {
        /// <summary>
        /// Reads all API server credentials for the specified space.
        /// </summary>
        /// <param name="spaceName">The name of the space.</param>
        /// <returns>All API server credentials for the space.</returns>
        ApiServerCredentialContainer[] ReadAllApiServerCredentials(string spaceName);

        /// <summary>
        /// Deletes a specific API server credential.
        /// </summary>
        /// <param name="spaceName">The name of the space.</param>
        /// <param name="credentialId">The ID of the credential to delete.</param>
        void DeleteApiServerCredential(string spaceName, string credentialId);

        /// <summary>
        /// Saves an API server credential.
        /// </summary>
        /// <param name="spaceName">The name of the space.</param>
        /// <param name="credentialId">The ID of the credential.</param>
        /// <param name="container">The credential container to save.</param>
        void SaveApiServerCredential(string spaceName, string credentialId, ApiServerCredentialContainer container);

        /// <summary>
        /// Updates the last used timestamp for a credential.
        /// </summary>
        /// <param name="spaceName">The name of the space.</param>
        /// <param name="credentialId">The ID of the credential.</param>
        /// <param name="lastUsed">The new last used timestamp.</param>
        void UpdateLastUsed(string spaceName, string credentialId, DateTime lastUsed);
    }
}
