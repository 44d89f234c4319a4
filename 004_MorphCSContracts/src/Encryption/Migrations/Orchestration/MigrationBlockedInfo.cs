/*
 * Describes the migration step that stopped an advance. It holds the version pair the step would
 * move between, its read barrier, the capability flags it needs, the subset the caller lacked, and
 * the step's type name. The orchestrator builds an instance when its capability check fails, and
 * the instance does not change afterwards.
 */
using System;

namespace Morph.CSContracts.Encryption.Migrations.Orchestration
{
    public sealed class MigrationBlockedInfo
    {
        private readonly int _fromVersion;
        private readonly int _toVersion;
        private readonly ReadBarrier _barrier;
        private readonly RepositoryMigrationCapabilities _requiredCapabilities;
        /// <summary>
        /// As the orchestrator builds it, this value is the required flags AND NOT the supplied
        /// flags. For example, required 0b011 with supplied 0b001 gives 0b010.
        /// </summary>
        private readonly RepositoryMigrationCapabilities _missingCapabilities;
        private readonly string _migrationName;

        public MigrationBlockedInfo(
            int fromVersion,
            int toVersion,
            ReadBarrier barrier,
            RepositoryMigrationCapabilities requiredCapabilities,
            RepositoryMigrationCapabilities missingCapabilities,
            string migrationName)
        {
            // A blank name throws ArgumentException, while the versions, barrier and flags are
            // stored as given.
            if (string.IsNullOrWhiteSpace(migrationName))
                throw new ArgumentException("migrationName cannot be null, empty or whitespace.", nameof(migrationName));

            _fromVersion = fromVersion;
            _toVersion = toVersion;
            _barrier = barrier;
            _requiredCapabilities = requiredCapabilities;
            _missingCapabilities = missingCapabilities;
            _migrationName = migrationName;
        }

        public int FromVersion => _fromVersion;
        public int ToVersion => _toVersion;
        public ReadBarrier Barrier => _barrier;
        public RepositoryMigrationCapabilities RequiredCapabilities => _requiredCapabilities;
        public RepositoryMigrationCapabilities MissingCapabilities => _missingCapabilities;
        public string MigrationName => _migrationName;
    }
}
