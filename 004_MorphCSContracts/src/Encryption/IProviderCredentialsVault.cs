
namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// Interface for accessing provider credentials from the vault.
    /// </summary>
    public interface IProviderCredentialsVault
    {
        /// <summary>
        /// Retrieves provider credentials by their ID.
        /// </summary>
        /// <param name="id">The ID of the provider credentials.</param>
        /// <returns>The provider credentials container, or null if not found.</returns>
        ProviderCredentialsContainer GetProviderCredentials(string id);

        /// <summary>
        /// Retrieves all provider credentials from the vault.
        /// </summary>
        /// <returns>All provider credentials in the vault.</returns>
        ProviderCredentialsContainer[] GetAllProviderCredentials();

        /// <summary>
        /// Inserts or updates provider credentials in the vault.
        /// </summary>
        /// <param name="container">The provider credentials container to save.</param>
        void UpsertProviderCredentials(ProviderCredentialsContainer container);

        /// <summary>
        /// Deletes provider credentials from the vault.
        /// </summary>
        /// <param name="id">The ID of the provider credentials to delete.</param>
        void DeleteProviderCredentials(string id);
    }
}
