namespace Morph.CSContracts.Encryption.Migrations.Orchestration
{
    /// <summary>
    /// Technology-agnostic services a migration step may require.
    /// </summary>
    [Flags]
    public enum RepositoryMigrationCapabilities
    {
        /// <summary>
        /// No capability.
        /// </summary>
        None = 0,

        /// <summary>
        /// Database editing capability.
        /// </summary>
        Db = 1 << 0,

        /// <summary>
        /// Crypto read-side lifecycle.
        /// </summary>
        ReadCrypto = 1 << 1,

        /// <summary>
        /// Crypto write-side lifecycle.
        /// </summary>
        WriteCrypto = 1 << 2,
    }
}
