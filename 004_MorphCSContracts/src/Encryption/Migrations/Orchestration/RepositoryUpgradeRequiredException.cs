/*
 * Exception describing a migration step that cannot run: source and target version, missing
 * capability flags and read barrier, each exposed through a read-only property. A static helper
 * picks a message from the capability flags.
 */
using System;

namespace Morph.CSContracts.Encryption.Migrations.Orchestration
{
    /// <summary>
    /// Thrown when a repository requires a migration whose capabilities
    /// this build does not provide.
    /// </summary>
    public class RepositoryUpgradeRequiredException : Exception
    {
        private readonly int                          fromVersion;
        private readonly int                          toVersion;
        private readonly RepositoryMigrationCapabilities missing;
        private readonly ReadBarrier                  barrier;

        public int FromVersion                          { get { return this.fromVersion; } }
        public int ToVersion                            { get { return this.toVersion; } }
        public RepositoryMigrationCapabilities MissingCapabilities { get { return this.missing; } }
        public ReadBarrier Barrier                      { get { return this.barrier; } }

        private static string BuildMessage (int fromVersion, int toVersion, RepositoryMigrationCapabilities capabilities) {
            // WriteCrypto is tested first, so flags holding both crypto bits get the write
            // message. Flags with neither bit, such as Db alone, get the generic message.
            if ((capabilities & RepositoryMigrationCapabilities.WriteCrypto) != 0) return "Repository migration requires Export(Write)/Import(Write) crypto paths, which are not available in this build.";
            if ((capabilities & RepositoryMigrationCapabilities.ReadCrypto) != 0) return "Repository migration requires Export(Read)/Import(Read) crypto paths, which are not available in this build.";
            return "Repository migration requires capabilities this build does not provide.";
        }
    }
}
