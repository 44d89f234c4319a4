using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using DbColumn = Morph.CSContracts.Database.DbColumn;

namespace Morph.DataDrivers.Database.DataReaders
{
    /// <summary>
    /// Reads Google BigQuery through its ODBC driver: tables and columns come from the driver's schema
    /// collections, and the driver's "rows outside row set" failure is told as a key problem.
    /// </summary>
    public class BigQueryDataReader : DataReaderBase
    {
        public BigQueryDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
        {
        }

        protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
        {
            using var conn = CreateConnection();
            return SchemaQueries.GetTables(conn, schemasFilter, token, null, false);
        }

        /// <summary>
        /// The datasets (schemas) are those the driver lists tables in.
        /// </summary>
        protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
        {
            using var conn = CreateConnection();
            return SchemaQueries.GetTables(conn, SchemasFilter.CreateEmpty(), token, null, false)
                .Select(t => t.Schema)
                .Where(s => !string.IsNullOrEmpty(s))
                .Distinct()
                .OrderBy(s => s, StringComparer.Ordinal)
                .ToList();
        }

        protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
        {
            using var conn = CreateConnection();
            // Column name, type name and size ordinals of the driver's columns schema rows.
            return SchemaQueries.GetSchemaColumns(conn, this, table, 3, 5, 6, token);
        }

        public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
        {
            using var conn = CreateConnection();
            // Column name and remarks ordinals of the driver's columns schema rows.
            return SchemaQueries.GetSchemaColumnComments(conn, new[] { null, table.Schema, table.Name }, 3, 11, token);
        }

        /// <summary>
        /// Truncate is carried out as a delete of all rows, and it cannot be cancelled.
        /// </summary>
        public override void TruncateTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
        {
            DeleteAllFromTable(table, noTableAction, timeout, CancellationToken.None);
        }

        /// <summary>
        /// Only the "Requested rows outside row set" error is replaced with a key message; any
        /// other exception comes back as is.
        /// </summary>
        public Exception WrapInvalidQueryException(OdbcException ex, bool raisedByImport)
        {
            if (ex.Message.EndsWith("Requested rows outside row set"))
            {
                var msg = "The primary key columns were specified incorrectly:" +
                          " the primary key columns specified for the SQL table" +
                          " (it could be 'Destination Keys' or 'Destination Key'," +
                          " depending on the context) do not exist or" +
                          " do not uniquely identify each row in the SQL table above.";
                // The bulk import hint is added only when the error came from an import.
                if (raisedByImport) { msg += "\nTry turning off bulk import."; }
                // The original ODBC exception is kept as the inner exception.
                return new Exception(msg, ex);
            }

            return ex;
        }
    }
}
