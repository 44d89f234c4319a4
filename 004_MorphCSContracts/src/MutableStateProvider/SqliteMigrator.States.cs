using System.Data.SQLite;

namespace Morph.CSContracts.MutableStateProvider
{
    public partial class SqliteMutableStateMigrator
    {
        /// <summary>
        /// Creates the MutableStates table the repository keeps states in, unless it exists: one row per connector
        /// and composite key (DynamicId), the encrypted state, its row version and the one it replaced, the time
        /// it was soft-deleted (null while live) and the time it was written, both in Unix milliseconds.
        /// </summary>
        public void MaybeCreateStatesTable(SQLiteTransaction transaction)
        {
            using var command = new SQLiteCommand(@"
CREATE TABLE IF NOT EXISTS MutableStates (
    ConnectorId TEXT NOT NULL,
    DynamicId TEXT NOT NULL,
    StateData TEXT,
    RowVersion TEXT,
    PrevRowVersion TEXT,
    MarkedForDelete INTEGER,
    LastUpdated INTEGER NOT NULL,
    PRIMARY KEY (ConnectorId, DynamicId)
);", transaction.Connection, transaction);
            command.ExecuteNonQuery();
        }
    }
}
