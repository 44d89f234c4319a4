namespace Morph.DataDrivers.RepositoryProviders.CryptoProviders
{
    /// <summary>
    /// Encrypts a space repository with the passphrase its space was given (RepositoryEncryptionConfig.Passphrase),
    /// under a key made from the passphrase and the server's salt.
    /// </summary>
    public sealed class PassphraseRepositoryCryptoProvider : RepositoryCryptoProviderBase
    {
        public const string ProviderType = "Passphrase";

        public PassphraseRepositoryCryptoProvider(string passphrase, byte[] salt)
            : base(DeriveKey(passphrase, salt), ProviderType)
        {
        }
    }
}
