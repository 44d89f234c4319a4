using System;

namespace Morph.DataDrivers.RepositoryProviders.CryptoProviders
{
    /// <summary>
    /// Locks a space repository that has no passphrase with the server's own salt: only the server that made
    /// it opens it. Its type name alone rebuilds it (RepositoryCryptoProviderFactory.TryBuildFromProviderType).
    /// </summary>
    public sealed class ServerLockRepositoryCryptoProvider : RepositoryCryptoProviderBase
    {
        public const string ProviderType = "ServerLock";

        public ServerLockRepositoryCryptoProvider(byte[] salt)
            : base(DeriveKey(Convert.ToBase64String(salt ?? throw new ArgumentNullException(nameof(salt))), salt), ProviderType)
        {
        }
    }
}
