/*
 * Exports an in-memory Dataset into an Oracle table. ExecuteAsync runs the work under a timeout;
 * because orderedCopy is set, it creates an empty temp table shaped like the mapped target
 * columns, bulk-copies the dataset into it with OracleBulkCopy, then moves the rows into the
 * target with one INSERT ... SELECT. The temp table is dropped on both the success and the failure
 * path. On success, a failed drop becomes a warning string in the returned array. On failure, it
 * is combined with the original exception. Every step runs on the same OracleConnection, and all
 * names are quoted by the SqlDialect taken from the data reader.
 */
using System;
using System.Text;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataDrivers.Database.Helpers;
using Morph.DataDrivers.Database.QueryExecution;
using Oracle.ManagedDataAccess.Client;
using OracleDataReader = Morph.DataDrivers.Database.DataReaders.OracleDataReader;

namespace Morph.DataDrivers.Database.BulkExport
{
    /// <summary>
    /// A helper class for export Dataset to Oracle table using OracleBulkCopy.
    /// </summary>
    public class OracleBulkExporter : IBulkExporter
    {
        /// <summary>
        /// Every step shares this connection: temp table creation, the bulk copy, the final INSERT
        /// and the drop.
        /// </summary>
        private readonly OracleConnection oracleConn;
        private readonly OracleDataReader dataReader;
        private readonly SqlDialectBase sqlDialect;
        private readonly DbTable targetTable;
        /// <summary>
        /// Selects the path in ExecuteAsync: true sends the rows through a temp table, false
        /// bulk-copies straight into the target.
        /// </summary>
        private readonly bool orderedCopy = true;
        private readonly int batchSize;
        /// <summary>
        /// In seconds; it is the OracleBulkCopy timeout, the INSERT command timeout and, converted
        /// to milliseconds, the overall task timeout.
        /// </summary>
        private readonly int exportTimeout;



        /// <summary>
        /// Constructor for OracleBulkExporter.
        /// </summary>
        public OracleBulkExporter(OracleConnection connection, OracleDataReader dataReader, DbTable targetTableName, int batchSize, int exportTimeout)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if (dataReader == null)
                throw new ArgumentNullException("dataReader");
            if (targetTableName == null)
                throw new ArgumentNullException("targetTableName");
            // Negative values are rejected here, so the -1 branch in ExecuteAsync is not reached
            // through this constructor.
            if(exportTimeout<0)
                throw new ArgumentException("exportTimeout should be >=0", "exportTimeout");

            this.oracleConn = connection;
            this.dataReader = dataReader;
            this.sqlDialect = this.dataReader.SqlDialect;
            this.targetTable = targetTableName;
            this.batchSize = batchSize;
            this.exportTimeout = exportTimeout;
        }


        /// <summary>
        /// Executes an asynchronous bulk export dataset from memory to the database.
        /// </summary>
        public System.Threading.Tasks.Task<string[]> ExecuteAsync(Dataset dataset, DbColumnMapping[] columnMappings, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Seconds become milliseconds, for example 30 becomes 30000, while -1 is passed
            // through unchanged rather than multiplied.
            int timeoutInMs = exportTimeout == -1 ? -1 : exportTimeout * 1000;
            // The worker gets its token from RunWithTimeout, and a BulkExportTimeoutException is
            // handed over for the timeout case.
            return TaskUtil.RunWithTimeout(ct => orderedCopy ? ExecuteWithInsertingFromTempTable(dataset, columnMappings, ct) : ExecuteWithOracleBulkCopy(dataset, columnMappings, ct), timeoutInMs, new BulkExportTimeoutException(), true, cancellationToken);
        }


        private string[] ExecuteWithOracleBulkCopy(Dataset dataset, DbColumnMapping[] columnMappings, System.Threading.CancellationToken cancellationToken)
        {
            CreateTableWithOracleBulkCopy(dataset, targetTable, columnMappings, cancellationToken);
            return Array.Empty<string>();
        }


        private string[] ExecuteWithInsertingFromTempTable(Dataset dataset, DbColumnMapping[] columnMappings, System.Threading.CancellationToken cancellationToken)
        {
            //Create a temporary table in the same schema as the original one, then insert from it into the original table.
            var tempTable = CreateTempTable(oracleConn, targetTable, columnMappings, cancellationToken);
            try
            {
                // The bulk copy fills the temp table only, so the target receives rows only
                // through the single INSERT below.
                CreateTableWithOracleBulkCopy(dataset, tempTable, columnMappings, cancellationToken);
                // Checked between the copy and the INSERT so a cancellation stops the run before
                // rows reach the target; the catch below still drops the temp table.
                cancellationToken.ThrowIfCancellationRequested();

                //Create the query to insert the data from the temp table to the original one.
                string nativeSql = GenerateInsertNativeSql(targetTable, tempTable, columnMappings);

                //impactedRows is ignored, because we drop table. 
                dataReader.RunCommandOnConnection(oracleConn, nativeSql, exportTimeout, cancellationToken: cancellationToken);

                //In result if exception was not thrown, all rows were affected.
                return TryDropTable(tempTable, cancellationToken); //Result
            }
            catch (Exception ex)
            {
                // If the drop succeeds, the original exception is rethrown. If the drop fails, the
                // overload throws an AggregateException holding both errors. If cancellation was
                // requested during the drop, an OperationCanceledException replaces the original.
                if (TryDropTable(tempTable, ex, cancellationToken))
                    throw;
                else 
                    return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Warning text naming the table by its full name, which is shared by both drop overloads.
        /// </summary>
        string WarningForTable(DbTable dbTable) { return "Failed to drop table \"" + dbTable.FullName + "\", it needs to be removed manually."; }

        /// <summary>
        /// Success-path drop: the returned array is the export result, either empty or holding a
        /// single warning when the drop failed.
        /// </summary>
        private string[] TryDropTable(DbTable dbTable, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                dataReader.DropTable(dbTable, SqlDropTruncateNoTableAction.Default, timeoutSeconds: dataReader.Connector.CommandTimeout); //Don't throw if not exists
                return Array.Empty<string>();
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                // When cancellation was requested, a failed drop surfaces as
                // OperationCanceledException instead of becoming a warning.
                cancellationToken.ThrowIfCancellationRequested();
                return Array.Empty<string>();
            }
            catch(Exception ex)
            {
                var warning = HelperUtil.CreateWarningText(WarningForTable(dbTable) + " Error details:", ex, null);
                return new string[] { warning };
            }
        }

        /// <summary>
        /// Failure-path drop: catchException is the error that aborted the export and is kept
        /// alongside any drop error.
        /// </summary>
        private bool TryDropTable(DbTable dbTable, Exception catchException, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                dataReader.DropTable(dbTable, SqlDropTruncateNoTableAction.Default, timeoutSeconds: dataReader.Connector.CommandTimeout); //Don't throw if not exists
                return true;
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                cancellationToken.ThrowIfCancellationRequested();
                return false;
            }
            catch (Exception ex)
            {
                var warning = new Exception(WarningForTable(dbTable), ex);
                // Both the export error and the drop error reach the caller, the first at index 0.
                throw new AggregateException(new[] { catchException, warning });
            }
        }

        /// <summary>
        /// Creates a temp table from an existing table, using the given column mapping
        /// </summary>
        private DbTable CreateTempTable(OracleConnection oracleConn, DbTable existingTable, DbColumnMapping[] columnMappings, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            //Generate a random and unique name for the temp table.
            DbTable tempTable = DatabaseUtil.GenerateTempTableName(existingTable);
            // The generated name is kept but its schema is discarded, so the CREATE TABLE below
            // uses an unqualified name.
            tempTable = new DbTable(tempTable.Name); // Remove the schema.

            //Create the query for creating the table.
            var sqlBuilder = new StringBuilder("CREATE TABLE ");
            sqlBuilder.Append(sqlDialect.WrapDbTableName(tempTable));

            sqlBuilder.Append(" AS SELECT ");

            // Column order follows columnMappings; GenerateInsertNativeSql relies on this because
            // it selects * from the temp table.
            for (var i = 0; i < columnMappings.Length; i++)
            {
                if (i != 0)
                    sqlBuilder.Append(", ");

                sqlBuilder.Append(sqlDialect.WrapName(columnMappings[i].DbColumnName));
            }

            sqlBuilder.Append(" FROM ");
            sqlBuilder.Append(sqlDialect.WrapDbTableName(existingTable));
            // The full statement reads like CREATE TABLE <temp> AS SELECT <A>, <B> FROM <target>
            // WHERE 1=0, which copies the column definitions but no rows.
            sqlBuilder.Append(" WHERE 1=0");// Make sure no rows are copied

            //Execute the query.
            try
            {
                // Uses the connector's command timeout, not exportTimeout.
                dataReader.RunCommandOnConnection(oracleConn, sqlBuilder.ToString(), dataReader.Connector.CommandTimeout, cancellationToken:cancellationToken);
                //impactedRows is ignored, because we drop table instead of rollback on error. We don't need the count.
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e) 
            {
                throw new Exception("Failed to copy data from temp table to destination table", e); 
            }

            return tempTable;
        }


        /// <summary>
        /// Streams the dataset rows into the given table (the temp table on the ordered path) using
        /// the mappings; it does not create a table.
        /// </summary>
        private void CreateTableWithOracleBulkCopy(Dataset dataset, DbTable targetTable, DbColumnMapping[] columnMappings, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using (var bcp = new OracleBulkCopy(oracleConn))
            {
                // We let the BulkCopy class handle batch size currently
                bcp.BatchSize = 0;

                // Use the export timeout as the bulk copy timeout
                bcp.BulkCopyTimeout = exportTimeout;

                // The schema is set only when the table has one; otherwise the destination name is
                // left unqualified.
                if (!string.IsNullOrEmpty(targetTable.Schema))
                {
                    bcp.DestinationSchemaName = sqlDialect.WrapName(targetTable.Schema);
                }

                bcp.DestinationTableName = sqlDialect.WrapName(targetTable.Name);

                // Each mapping pairs a dataset field name with the quoted database column name.
                Array.ForEach(columnMappings, (ic) => bcp.ColumnMappings.Add(ic.FieldName, sqlDialect.WrapName(ic.DbColumnName)));


                // DatasetDataReader presents the dataset to OracleBulkCopy as a data reader built
                // from the same mappings.
                using (var reader = new DatasetDataReader(dataset, columnMappings))
                {
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        bcp.WriteToServer(reader);
                    }
                    catch (Exception) when (cancellationToken.IsCancellationRequested)
                    {
                        // Any error raised while cancellation is pending is reported as
                        // OperationCanceledException rather than the provider's own exception.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
        }

        /// <summary>
        /// Builds INSERT INTO &lt;table&gt;(&lt;A&gt;, &lt;B&gt;) SELECT * FROM
        /// &lt;insertTable&gt;; the column list and the temp table's columns line up because both
        /// come from the same mappings in the same order.
        /// </summary>
        private string GenerateInsertNativeSql(DbTable table, DbTable insertTable, DbColumnMapping[] dbColumnMappings)
        {
            var sqlBuilder = new StringBuilder(200);
            sqlBuilder.Append("INSERT INTO ");
            sqlBuilder.Append(sqlDialect.WrapDbTableName(table));
            sqlBuilder.Append('(');

            for (var i = 0; i < dbColumnMappings.Length; i++)
            {
                if (i != 0)
                    sqlBuilder.Append(", ");

                sqlBuilder.Append(sqlDialect.WrapName(dbColumnMappings[i].DbColumnName));
            }

            sqlBuilder.Append(") SELECT * FROM ");
            sqlBuilder.Append(sqlDialect.WrapDbTableName(insertTable));
            return sqlBuilder.ToString();
        }
    }
}
