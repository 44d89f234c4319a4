
namespace Morph.CSContracts.Encryption.Migrations.Orchestration
{
    /// <summary>
    /// State machine for a single repository crypto-state version bump.
    /// </summary>
    public interface IRepositoryMigration
    {
        /// <summary>
        /// Crypto-state version when this migration should be applied.
        /// </summary>
        int FromVersion { get; }

        /// <summary>
        /// Crypto-state version after migration succeeds.
        /// </summary>
        int ToVersion { get; }

        /// <summary>
        /// Read barrier policy for initialization around crypto-state version upgrades.
        /// </summary>
        ReadBarrier Barrier { get; }

        /// <summary>
        /// Services required by this migration step.
        /// </summary>
        RepositoryMigrationCapabilities RequiredCapabilities { get; }

        /// <summary>
        /// Performs the migration using the supplied context.
        /// </summary>
        void Migrate(RepositoryMigrationContext ctx);
    }
}
