/*
 * Maps each migration's source version to that migration, so the step that applies to a repository
 * can be looked up by its current version. Current builds a fresh registry holding the shipped
 * steps 1→2 through 4→5. GetNext returns null when no step starts at the given version, such as 5
 * with that set.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Encryption.Migrations
{
    /// <summary>
    /// Keyed by FromVersion so the driver can ask "what comes next?" from the
    /// repository's current recorded schema version.
    /// </summary>
    public sealed class RepositoryMigrationRegistry
    {
        public const int MinRepositoryVersion = 1;

        /// <summary>
        /// Keyed by FromVersion, so there is at most one migration per source version.
        /// </summary>
        private readonly Dictionary<int, Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration> table;

        public RepositoryMigrationRegistry (IEnumerable<Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration> migrations) {
            this.table = new Dictionary<int, Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration>();
            // A null sequence gives an empty registry rather than an error.
            if (migrations == null) return;
            foreach (var m in migrations) Register(m);
        }

        /// <summary>
        /// The migrations shipped in this build.
        /// </summary>
        public static RepositoryMigrationRegistry Current {
            get {
                // A new instance is built on each read, so registrations added to one instance do
                // not appear in the next.
                return new RepositoryMigrationRegistry(new [] {
                    (Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration) new RepositoryMigration_1_to_2(),
                    (Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration) new RepositoryMigration_2_to_3(),
                    (Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration) new RepositoryMigration_3_to_4(),
                    (Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration) new RepositoryMigration_4_to_5()
                });
            }
        }

        public void Register (Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration migration) {
            if (migration == null) throw new ArgumentNullException (nameof (migration));
            // TryAdd fails on a second migration with the same FromVersion and that failure
            // becomes an exception; the first registration stays in place.
            if (! this.table.TryAdd (migration.FromVersion, migration))
                throw new Exception ("Duplicate migration registered for source version " + migration.FromVersion + ".");
        }

        public Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration? GetNext (int repoVersion) {
            Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration? m;
            // A missing version leaves m null, which is returned; for example, 0 or 5 find nothing
            // with the shipped steps.
            this.table.TryGetValue (repoVersion, out m);
            return m;
        }
    }
}
