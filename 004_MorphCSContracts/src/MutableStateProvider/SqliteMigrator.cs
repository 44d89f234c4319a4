/*
 * Carries one stored row as a record and migrates a SQLite mutable-state store inside a
 * transaction supplied by the caller. The schema step creates the table when absent, and the
 * row-version step adds that column to older tables. Connector migration moves a Power BI
 * connector's state into an encrypted row and switches the connector to mutable state. Each
 * command runs on the transaction's connection, so the caller's commit or rollback decides whether
 * the changes persist.
 */
using System;
using System.Data.SQLite;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.MutableStateProvider
{
    /// <summary>
    /// Holds a row's raw stored value, its optional UTC timestamp and its row version as text.
    /// </summary>
    public readonly struct SqliteMutableRecord
    {
        public SqliteMutableRecord(string value, DateTime? timestampUtc, string rowVersion)
        {
            this.RawValue = value;
            this.TimestampUTC = timestampUtc;
            this.RowVersion = rowVersion;
        }

        public string RawValue { get; }
        public DateTime? TimestampUTC { get; }
        public string RowVersion { get; }
    }

    public partial class SqliteMutableStateMigrator
    {
        public void MaybeCreateSchema(SQLiteTransaction transaction)
        {
            // IF NOT EXISTS makes this safe to run on every start; an existing table keeps its
            // columns as they are.
            var cmdCreateSchema = new SQLiteCommand(@"
CREATE TABLE IF NOT EXISTS mutable_state (
	id character varying(300) PRIMARY KEY,
	connector_id character varying(300) NOT NULL,
	value character varying(255) DEFAULT NULL,
	timestamp bigint NOT NULL,
  row_version bigint NOT NULL,
	is_deleted boolean NOT NULL
);
", transaction.Connection, transaction);

            using (cmdCreateSchema)
                cmdCreateSchema.ExecuteNonQuery();
        }

        public (bool isMigrated, DataConnectorBase result) MigrateDataConnector(DataConnectorBase source, ReadAccessMasterKey readKey, SQLiteTransaction tx)
        {
            // Only Power BI connectors are migrated; any other connector is returned unchanged
            // with isMigrated false.
            if (source is PowerBiDataConnector pbi)
            {
                var migrated = pbi.Clone();
                var msalState = new MsalMutableState();
                // The state is read from the clone, and the clone is what gets UseMutableState set
                // and is returned.
                msalState.ReadFromConnector(migrated);
                this.CreateRawState(msalState, migrated.Id, readKey, tx);
                migrated.UseMutableState = true;
                return (true, migrated);
            }

            return (false, source);
        }

        private void CreateRawState(MutableState state, Guid connectorId, ReadAccessMasterKey readKey, SQLiteTransaction tx)
        {
            var cmdInsert = new SQLiteCommand(MutableStateQueryResources.InsertMutableState, tx.Connection, tx);

            using (cmdInsert)
            {
                // A null dynamic id makes the row id the escaped type id alone.
                MutableStateCompositeKey key = MutableStateCompositeKey.ForMutableState(state, connectorId, null);
                // The serialized state is encrypted with the read key before storage, so the value
                // column never holds the plain serialized state.
                string rawValue = EncryptionService<IRepositoryEncryptionContainer>.EncryptMutableStateWithCustomKey(MutableStateSerializer.SerializeState(state), readKey);
                cmdInsert.Parameters.Add(new SQLiteParameter("connectorId", key.ConnectorId.ToString()));
                cmdInsert.Parameters.Add(new SQLiteParameter("id", key.ToString()));
                cmdInsert.Parameters.Add(new SQLiteParameter("value", rawValue));
                // The timestamp is stored as Unix milliseconds of the current UTC time.
                cmdInsert.Parameters.Add(new SQLiteParameter("timestamp", DateTimeUtil.ToUnixTimestampMilliseconds(DateTime.UtcNow)));
                try
                {
                    cmdInsert.ExecuteScalar();
                }
                catch (Exception)
                {
                    // Cancels the command before rethrowing, so the caller still sees the original
                    // error.
                    cmdInsert.Cancel();
                    throw;
                }
            }
        }

        public void MaybeAddRowVersionColumn(SQLiteTransaction transaction)
        {
            var cmdCheckColumn = new SQLiteCommand(@"
SELECT p.name FROM pragma_table_info('mutable_state') AS p WHERE p.name = 'row_version';", transaction.Connection, transaction);

            using (cmdCheckColumn)
            {
                using (var columnReader = cmdCheckColumn.ExecuteReader())
                {
                    // Any row means the column already exists, so the schema is left alone.
                    if (columnReader.Read())
                        return;
                }
            }
            
            // The default of 0 gives existing rows a value, which NOT NULL requires when adding
            // the column.
            var cmdAddColumn = new SQLiteCommand(@"
ALTER TABLE mutable_state ADD COLUMN row_version BIGINT NOT NULL DEFAULT 0;", transaction.Connection, transaction);

            using (cmdAddColumn)
            try
            {
                cmdAddColumn.ExecuteNonQuery();
            }
            catch (Exception)
            {
                cmdAddColumn.Cancel();
                throw;
            }
        }
    }
}
