/*
 * Bundles what one migration step receives: the repository's location, the encryption service, the
 * caller's read password and write password hash, and an optional resolver from a string to a
 * legacy crypto provider. TryAdvance creates a fresh instance for each step and hands it to that
 * step's Migrate. Steps share nothing through it except these references.
 */
using System;

namespace Morph.CSContracts.Encryption.Migrations.Orchestration
{
    public sealed class RepositoryMigrationContext
    {
        private readonly string _connectionString;
        private readonly string _repositoryPath;
        private readonly RepositoryEncryptionService _encryptionService;
        private readonly string _readPassword;
        private readonly string _writePasswordHash;
        private readonly Func<string, DataConnectors.IRepositoryCryptoProvider>? _legacyCryptoProviderResolver;

        public RepositoryMigrationContext(
            string connectionString,
            string repositoryPath,
            RepositoryEncryptionService encryptionService,
            string readPassword,
            string writePasswordHash,
            Func<string, DataConnectors.IRepositoryCryptoProvider>? legacyCryptoProviderResolver)
        {
            // Only the connection string is validated here. The path, passwords, hash and resolver
            // are stored as given and may be null when the caller of TryAdvance omitted them.
            if (string.IsNullOrWhiteSpace(connectionString))
                throw new ArgumentException("connectionString cannot be null, empty or whitespace.", nameof(connectionString));

            _connectionString = connectionString;
            _repositoryPath = repositoryPath;
            _encryptionService = encryptionService;
            _readPassword = readPassword;
            _writePasswordHash = writePasswordHash;
            _legacyCryptoProviderResolver = legacyCryptoProviderResolver;
        }

        public string ConnectionString => _connectionString;
        public string RepositoryPath => _repositoryPath;
        public RepositoryEncryptionService EncryptionService => _encryptionService;
        public string ReadPassword => _readPassword;
        public string WritePasswordHash => _writePasswordHash;
        public Func<string, DataConnectors.IRepositoryCryptoProvider>? LegacyCryptoProviderResolver => _legacyCryptoProviderResolver;
    }
}
