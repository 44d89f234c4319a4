namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// Interface for accessing database signature credentials from the vault.
    /// </summary>
    public interface IDbSignaturesVault
    {
        /// <summary>
        /// Reads all stored database signature credentials.
        /// </summary>
        /// <returns>Array of database signature credential containers.</returns>
        DbSignatureCredentialContainer[] ReadAllDbSignatureCredentials();

        /// <summary>
        /// Saves or updates a database signature credential.
        /// </summary>
        /// <param name="credentialId">The ID of the credential.</param>
        /// <param name="container">The credential container to save.</param>
        void SaveDbSignatureCredential(string credentialId, DbSignatureCredentialContainer container);

        /// <summary>
        /// Deletes a database signature credential.
        /// </summary>
        /// <param name="credentialId">The ID of the credential to delete.</param>
        void DeleteDbSignature(string credentialId);
    }
}
