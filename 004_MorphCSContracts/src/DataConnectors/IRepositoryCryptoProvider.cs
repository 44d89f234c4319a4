namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Decrypt must reverse Encrypt of the same provider type. CanHandle lets a provider accept
    /// inputs written by another provider type, so stored values survive provider changes.
    /// </summary>
    public interface IRepositoryCryptoProvider
    {
        /// <summary>
        /// Encrypts an input.
        /// </summary>
        /// <param name="input">The input to encrypt.</param>
        /// <returns>Encrypted string.</returns>
        string Encrypt(string input);

        /// <summary>
        /// Decrypts an encrypted input.
        /// </summary>
        /// <param name="input">The encrypted input.</param>
        /// <returns>Decrypted string.</returns>
        string Decrypt(string input);

        /// <summary>
        /// Returns the type of repository crypto provider.
        /// </summary>
        string ProviderType { get; }

        /// <summary>
        /// Can the crypto provider decrypt the input of some type.
        /// </summary>
        /// <param name="providerType">The type of the provider to check.</param>
        /// <returns>True, if the provider of this type can crypt inputs produced from the specified provider.</returns>
        bool CanHandle(string providerType);
    }
}
