/*
 * Moves a repository forward one version at a time until it matches the version this library
 * targets. Each loop pass reads the stored version, looks up the migration registered for it, and
 * checks that the caller's capability flags cover what that migration needs. It then runs the
 * migration with a fresh context. The stored version is read again after every step, and a
 * migration that fails to raise it causes a throw. The loop ends by returning an up-to-date or
 * blocked result, or by throwing.
 */
using System;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;

namespace Morph.CSContracts.Encryption.Migrations.Orchestration
{
    public sealed class RepositoryMigrationOrchestrator
    {
        private readonly RepositoryMigrationRegistry _registry;
        private readonly Func<int> _repoVersionProvider;
        private readonly int _currentRepoVersion;
        private readonly Func<string, DataConnectors.IRepositoryCryptoProvider>? _legacyResolver;
        private readonly RepositoryEncryptionService _encryptionService;
        private readonly string _connectionString;
        private readonly string? _repositoryPath;

        public RepositoryMigrationOrchestrator(
            RepositoryMigrationRegistry registry,
            Func<int> repoVersionProvider,
            int currentRepoVersion,
            Func<string, DataConnectors.IRepositoryCryptoProvider>? legacyResolver,
            RepositoryEncryptionService encryptionService,
            string connectionString,
            string? repositoryPath)
        {
            _registry = registry ?? throw new ArgumentNullException(nameof(registry));
            _repoVersionProvider = repoVersionProvider ?? throw new ArgumentNullException(nameof(repoVersionProvider));
            _currentRepoVersion = currentRepoVersion;
            _legacyResolver = legacyResolver;
            _encryptionService = encryptionService ?? throw new ArgumentNullException(nameof(encryptionService));
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _repositoryPath = repositoryPath;
        }

        public MigrationAdvanceResult TryAdvance(
            RepositoryMigrationCapabilities capabilities,
            string? readPassword = null,
            string? writePasswordHash = null)
        {
            // Records whether any step has run, so a blocked or up-to-date result also reports
            // progress made earlier in the same call.
            var advanced = false;

            while (true)
            {
                // The version is read fresh on each pass, and versions below 1 are rejected rather
                // than guessed.
                var meta = _repoVersionProvider();
                if (meta < 1)
                {
                    Loggers.Connectors.Error("Repository version must be >= 1. No automatic detection.");
                    throw new Exception("Repository version must be >= 1.");
                }

                if (meta == _currentRepoVersion)
                    return new MigrationAdvanceResult(true, advanced, null);

                // A stored version newer than the target cannot be migrated down, so it is fatal.
                if (meta > _currentRepoVersion)
                    throw new Exception("This version of Nebula is no longer compatible with your repository! Please use an older version that is compatible with hte repostiroy.");

                Loggers.Connectors.Information("Migration advance from {from} to {to}.", meta, _currentRepoVersion);

                // Migrations are keyed by source version, and each step is treated as moving from
                // meta to meta + 1.
                var next = _registry.GetNext(meta);
                if (next == null)
                {
                    Loggers.Connectors.Error("No registered migration from version {from}. This likely means that database version and this library version are out of sync",meta);
                    throw new Exception($"No migration registered from version {meta}.");
                }

                // Holds the flags the migration needs that the caller did not supply. For example,
                // required 0b0110 with supplied 0b0010 leaves 0b0100, which blocks the step.
                var missing = next.RequiredCapabilities & ~capabilities;
                if (missing != RepositoryMigrationCapabilities.None)
                {
                    Loggers.Connectors.Debug("Migration blocked: v{from}->v{to} missing {missing}.", meta, meta + 1, missing);

                    var blocked = new MigrationBlockedInfo(
                        meta,
                        meta + 1,
                        next.Barrier,
                        next.RequiredCapabilities,
                        missing,
                        next.GetType().Name);

                    // Returning instead of throwing lets the caller supply the missing
                    // capabilities and call again.
                    return new MigrationAdvanceResult(false, advanced, blocked);
                }

                var ctx = new RepositoryMigrationContext(
                    _connectionString,
                    _repositoryPath!,
                    _encryptionService,
                    readPassword!,
                    writePasswordHash!,
                    _legacyResolver);

                try
                {
                    next.Migrate(ctx);
                }
                catch (Exception ex)
                {
                    Loggers.Connectors.Error(ex, "Migration failed v{meta}->v{to} ({name}).", meta, meta + 1, next.GetType().Name);
                    throw;
                }

                advanced = true;

                // For example, starting from version 3, a step that leaves the stored version at 3
                // throws below, while one that moves it to 4 continues the loop.
                var after = _repoVersionProvider();
                Loggers.Connectors.Information("Migration completed to v{v} ({name}).", after, next.GetType().Name);

                if (after <= meta)
                    throw new Exception($"Migration {next.GetType().Name} did not advance repository version.");
            }
        }
    }
}
