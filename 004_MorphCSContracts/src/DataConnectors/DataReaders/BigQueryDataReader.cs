/*
 * Adapts the shared data reader base to BigQuery. Tables, views and columns are read through a
 * connection opened for that call and disposed when the call ends. Schema names come from running
 * the dialect's schema SQL. Truncation is done by deleting every row. ODBC errors ending in a
 * known row-set message are turned into a primary-key explanation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Morph.CSContracts.DataConnectors.SqlDialects;
using System.Data.Odbc;

namespace Morph.CSContracts.DataConnectors.DataReaders
{
    public class BigQueryDataReader : DataReaderBase
    {
        #region Constructors
        public BigQueryDataReader(DbDataConnectorBase connector, 
                                  SqlDialectBase dialect)
            : base(connector, dialect)
        {
        }
        #endregion

        #region Get tables and columns

        #region Tables and views

        protected override List<DbTable> _GetTablesAndViews(
            SchemasFilter schemasFilter,
            CancellationToken token)
        {
            using (var conn = CreateConnection())
            {
                return conn.GetBigQueryTables(schemasFilter,
                                              token);
            }
        }

        #endregion

        #region Schemas

        protected override List<string> _GetSchemasFromSystemTable(
            CancellationToken token)
        {
            // Takes each result row's first column as a string, so the dialect's schema query must
            // return the schema name first.
            return ExecuteReader(SqlDialect.GetSchemasSql,
                                 token,
                                 rd => rd.GetString(0));
        }

        #endregion

        #region Columns

        protected override List<DbColumn> _GetColumns(DbTable table,
                                                      CancellationToken token)
        {
            using (var conn = CreateConnection())
            {
                // Zero-based positions in each column-metadata row of the name, data type and
                // comment.
                int columnNameIdx = 3,
                    dataTypeIdx = 5, commentIdx = 6;
                // Restriction values matched by position. The first is left null, and the next two
                // limit the lookup to this table's schema and name.
                string[] literals = new[] { null, table.Schema, table.Name };
                return conn.GetColumns(SqlDialect,
                                       literals, columnNameIdx,
                                       dataTypeIdx,
                                       commentIdx: commentIdx,
                                       token: token);
            }
        }

        #endregion

        #endregion

        #region TruncateTable

        public override void TruncateTable(DbTable table, 
                                           SqlDropTruncateNoTableAction noTableAction, 
                                           int timeout)
        {
            // Passes the no-table action and timeout through, with no way to cancel.
            DeleteAllFromTable(table, noTableAction, timeout, CancellationToken.None);
        }

        #endregion

        #region WrapInvalidQueryException
        /// <summary>
        /// Returns the original exception unchanged unless its message ends with the row-set text.
        /// </summary>
        public Exception WrapInvalidQueryException(OdbcException ex,
                                                   bool raisedByImport)
        {
            if (ex.Message.EndsWith("Requested rows outside row set"))
            {
                var msg = "The primary key columns were specified incorrectly:" +
                          " the primary key columns specified for the SQL table" +
                          " (it could be 'Destination Keys' or 'Destination Key'," +
                          " depending on the context) do not exist or" +
                          " do not uniquely identify each row in the SQL table above.";
                // The bulk-import hint is added only when the error was raised during an import.
                if (raisedByImport) { msg += "\nTry turning off bulk import."; }
                return new Exception(msg, ex);
            }

            return ex;
        }
        #endregion
    }
}
