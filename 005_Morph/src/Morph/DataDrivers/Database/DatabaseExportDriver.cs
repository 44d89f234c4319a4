using Morph.FSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Database.DataReaders;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Database.Helpers;
using Morph.CSContracts;
using Morph.DataServices.Aux.Containers;
using Morph.DataServices;
using DbColumn = Morph.CSContracts.Database.DbColumn;

namespace Morph.DataDrivers.Database
{
	/// <summary>
	/// Driver that can export a dataset to a database table.
	/// </summary>
	public class DatabaseExportDriver
	{
		readonly Dataset dataset;
		readonly DbDataConnectorBase connector;
		readonly DataReaderBase dataReader;
		readonly SqlDialectBase dialect;
		readonly DatabaseExportDriverOptions options;

		/// <summary>
		/// Constructs a new DatabaseExportDriver object.
		/// </summary>
		/// <param name="dataset">Dataset to export.</param>
		/// <param name="options">Driver options.</param>
		public DatabaseExportDriver(Dataset dataset, DatabaseExportDriverOptions options)
		{
			if (dataset == null)
				throw new ArgumentNullException("dataset");
			// Options is a struct, so this changes only the local copy that is then stored. The
			// caller's value keeps its batch size. Without multi-row inserts or multiple
			// statements, each command carries exactly one row.
			if (!IsBatchedExportSupported(options.DataReader))
				options.BatchSize = 1;
			this.dataset = dataset;
			this.dataReader = options.DataReader;
			this.connector = options.DataReader.Connector;
			this.dialect = options.DataReader.SqlDialect;
			this.options = options;
		}

		/// <summary>
		/// Returns dataset.
		/// </summary>
		public Dataset Dataset
		{
			get { return dataset; }
		}

		/// <summary>
		/// Returns connector for the associated database.
		/// </summary>
		public DbDataConnectorBase Connector
		{
			get { return connector; }
		}

		/// <summary>
		/// Returns instance of DataReaderBase, derived from DataReaderBase, for the driver.
		/// </summary>
		public DataReaderBase DataReader
		{
			get { return dataReader; }
		}

		/// <summary>
		/// Returns SQL dialect.
		/// </summary>
		public SqlDialectBase SqlDialect
		{
			get { return dialect; }
		}

		/// <summary>
		/// Returns driver options.
		/// </summary>
		public DatabaseExportDriverOptions Options
		{
			get { return options; }
		}

		/// <summary>
		/// Checks if the database works with this dialect in a way so that batched export is supported.
		/// </summary>
		/// <param name="reader">Data reader of the database.</param>
		public static bool IsBatchedExportSupported(DataReaderBase reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			// Either capability lets one command carry several rows, so either one is enough.
			return reader.SqlDialect.IsInsertOfMultipleRowsSupported || reader.IsMultipleStatementsSupported;
		}

		/// <summary>
		/// Checks if the database works with this dialect in a way this the flag to roll back failed batches can be used.
		/// </summary>
		/// <param name="dialect">Dialect to inspect.</param>
		public static bool IsFlagFailedBatchesModeCanBeRolledBack(SqlDialectBase dialect)
		{
			// Rollback of a failed batch needs transactions. If an error aborts the transaction,
			// it also needs savepoints to undo only that batch.
			return true
				&& dialect.IsTransactionsSupported
				&& (
					!dialect.IsTransactionAbortedByError
					|| dialect.IsRollbackToSavepointSupported
				);
		}

		/// <summary>
		/// Checks the ANSI session mode of a Teradata..
		/// </summary>
		static void CheckValidTeradataSessionMode(DataReaderBase reader, DbConnection connection, CancellationToken cancellationToken)
		{
			if (reader is TeradataDataReader teradataReader)
			{
				TeradataDataConnector teradataConnector = reader.Connector as TeradataDataConnector;
				if (teradataConnector != null)
				{
					// TERA mode is accepted as configured, with no query against the session.
					if (teradataConnector.GetConfiguredSessionMode() == "TERA")
						return;
					// Explicit ANSI mode, or a session that does not report ANSI transaction mode,
					// stops the export before any data is written.
					if (teradataConnector.GetConfiguredSessionMode() == "ANSI"
						|| !teradataReader.CheckAnsiTransactionMode(connection, cancellationToken))
					{
						throw new Exception("Export is allowed with ANSI session transactions only (BTET mode)");
					}
					else
						return;
				}

				// Without a Teradata connector, the mode is checked only over ODBC. Other
				// connectors pass without a check.
				if (reader.Connector is OdbcDataConnector
					&& !teradataReader.CheckAnsiTransactionMode(connection, cancellationToken))
				{
					throw new Exception("Export is allowed with ANSI session transactions only (BTET mode)");
				}
			}
		}

		/// <summary>
		/// Runs an export task asynchronously.
		/// </summary>
		public async Task<Field[]> RunExportAsync(CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			DatabaseUtil.ForbidDialects(this.SqlDialect,
				typeof(AthenaDialect),
				typeof(BigQueryDialect),
				typeof(DatabricksDialect),
				typeof(DenodoDialect),
				typeof(HiveDialect),
				typeof(OtherSqlDialect)
			);

			// Create an error collection column.
			// It is created even if the driver doesn't collect errors
			// because it will be handy in the logic of error collection.
			ProtoColumn errorColumn = new ProtoColumn(DatasetModule.SysColErrors);

			using (DbConnection connection = Connector.CreateConnection())
			{
				connection.Open();

				// The session check runs on the same open connection the export uses, so it sees
				// that session's mode.
				CheckValidTeradataSessionMode(DataReader, connection, cancellationToken);

				// Run the custom SQL if requested
				if (options.CustomSql != null)
					DataReader.RunCommandOnConnection(connection, options.CustomSql, Connector.CommandTimeout, false, cancellationToken);

				// Export
				int timeout = Connector.ExportTimeout == -1 ? -1 : Connector.ExportTimeout * 1000;
				// The export runs on a worker task under the time limit. waitForTaskCancellation lets
				// the export's own failure win over the timeout exception when both occur.
				await TaskUtil.AddTimeout(
					workerTaskFactory: ct => Task.Run(() => ExportInternalAsync(connection, errorColumn, ct)),
					millisecondsTimeout: timeout,
					timeoutException: new DatabaseExportTimeoutException(),
					waitForTaskCancellation: true,
					cancellationToken: cancellationToken
				);
			}
			Field[] resultFields = dataset.Fields;
			// Result fields gain the error column only in reporting mode, which matches the rows
			// filled by ExportBatchWithReporting.
			if (options.CollectResults)
				resultFields = DatasetModule.AppendField(errorColumn.ToField(), resultFields);
			return resultFields;
		}

		/// <summary>
		/// Intended for exporting implementation. Asynchronous.
		/// </summary>
		async Task ExportInternalAsync(DbConnection connection, ProtoColumn errorColumn, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			DbTable table = SqlDialect.ParseTableName(options.TableName);
			List<DbColumn> tableColumns = await ColumnMapper.GetColumnsByUnqualifiedTableNameAsync(DataReader, table, cancellationToken);

			DbColumnMapping[] mappings = Options.MapColumnNames
				? ColumnMapper.MatchColumnsWithExplicitMapping(dataset, tableColumns, options.ColumnMappings)
				: ColumnMapper.MatchColumnsWithAutomaticMapping(dataset, tableColumns);

			InsertCommandData data = new InsertCommandData(this.Dataset, this.SqlDialect, table, mappings);

			// All batches share one transaction, so in fast mode any failure rolls back every row
			// inserted so far.
			using (DbTransaction initialTransaction = connection.BeginTransaction())
			{
				// This is a separate variable because the batch methods may replace the
				// transaction by restarting it. Commit or rollback must act on the current one.
				DbTransaction transaction = initialTransaction;
				// An empty dataset commits nothing. The transaction is disposed unused.
				if (dataset.Length > 0)
				{
					Tuple<int, int> range = new Tuple<int, int>(0, dataset.Length - 1);
					try
					{
						if (options.CollectResults)
							ExportBatchWithReporting(ref transaction, range, options.BatchSize, data, errorColumn, cancellationToken);
						else
							ExportBatchFast(ref transaction, range, options.BatchSize, data, false, cancellationToken);
						transaction.Commit();
					}
					catch (Exception exc)
					{
						// The rollback targets the current transaction, which may differ from the
						// initial one after restarts.
						DbTransactionUtil.RollbackTransaction(transaction, "transaction for export", exc);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Exports a bunch of rows of the model.
		/// </summary>
		/// <param name="transaction">Transaction the procession is performed under.</param>
		/// <param name="range">Range of rows to export (indeces).</param>
		/// <param name="batchSize">Size of the export batch.</param>
		/// <param name="data">Export command data.</param>
		void ExportBatchFast(ref DbTransaction transaction, Tuple<int, int> range, int batchSize, InsertCommandData data, bool fastRestart, CancellationToken cancellationToken)
		{
			DbConnection connection = transaction.Connection;

			foreach (Tuple<int, int> batchRange in DatabaseUtil.GenerateBatches(range, batchSize))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// That's a range in the model (indeces):
				int headIndex = batchRange.Item1, tailIndex = batchRange.Item2;

				// Validation to check if the model was corrupted
				if (options.FailOnMismatchColumnType && !fastRestart)
				{
					Tuple<int, DbColumnMapping> result = CheckMismatchColumnType(batchRange, data);
					if (result != null)
					{
						string message =
							$"Row {ContractsUtil.RowNumberFromIndex(result.Item1).ToLower()}, column " +
							$"{StringUtil.InBrackets(result.Item2.FieldName)} contains badly " +
							$"formatted value for target column of type {result.Item2.DbColumnType}";
						throw new Exception(message);
					}
				}

				if (!DoSingleInsert(transaction, batchRange, data, out Exception exc))
				{
					// At size 1 the failing row is known exactly, so it is reported by its row
					// number.
					if (batchSize == 1)
					{
						throw new Exception(
							"Row " + ContractsUtil.RowNumberFromIndex(headIndex).ToLower() + ": " + exc.Message);
					}
					else
					{
						// On these databases an error leaves the transaction unusable, so it is
						// rolled back and restarted before the retry.
						if (SqlDialect.IsTransactionAbortedByError)
						{
							// Must restart the transaction - it was abruptly
							// aborted by the insert error.

							if (transaction != null)
								transaction.Rollback();  // this is for safety -- SqlServer doesn't require explicit
														 // rolling back after errors
							DbTransactionUtil.RestartTransaction(connection, ref transaction);
						}
						// The failed batch is retried in batches a tenth the size to find the
						// failing row, for example 100, then 10, then 1. A failure at size 1
						// throws with that row's number. The broader message below is reached only
						// if every smaller batch succeeds.
						ExportBatchFast(ref transaction, batchRange, Math.Max(1, batchSize / 10), data, true, cancellationToken);

						throw new Exception(
							"Rows " + (batchRange.Item1 + 1) + " to " + (batchRange.Item2 + 1) + ": " + exc.Message);
					}
				}
			}
			return;
		}

		/// <summary>
		/// Exports a bunch of rows of the model with collecting errors.
		/// </summary>
		/// <param name="transaction">Transaction the procession is performed under.</param>
		/// <param name="range">Range of rows to export (indeces).</param>
		/// <param name="batchSize">Size of the export batch.</param>
		/// <param name="data">Export command data.</param>
		/// <param name="errorColumn">The error collection column.</param>
		void ExportBatchWithReporting(ref DbTransaction transaction, Tuple<int, int> range, int batchSize, InsertCommandData data, ProtoColumn errorColumn, CancellationToken cancellationToken)
		{
			DbConnection connection = transaction.Connection;

			// Rows are processed batch by batch. Each batch is attempted independently, and
			// failures are recorded rather than thrown.
			foreach (Tuple<int, int> batchRange in DatabaseUtil.GenerateBatches(range, batchSize))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// That's a range in the model (indeces):
				int headIndex = batchRange.Item1, tailIndex = batchRange.Item2;

				string message = null;

				// Validation to check if the model was corrupted
				if (options.FailOnMismatchColumnType)
				{
					Tuple<int, DbColumnMapping> result = CheckMismatchColumnType(batchRange, data);
					if (result != null)
						message = string.Format("Column {0} contains badly formatted value for target column of type {1} at row {2}",
							StringUtil.InBrackets(result.Item2.FieldName), result.Item2.DbColumnType, ContractsUtil.RowNumberFromIndex(result.Item1).ToLower());
				}

				// Idea: If savepoints are supported, create a savepoint before an insert
				// command run. If the run fails, roll back to the saved point.
				// The savepoint name must be unique within the transaction.
				bool noTypeMismatch = message == null;
				// A savepoint is needed only when an error would abort the whole transaction and
				// the dialect can roll back to a savepoint. With a type mismatch no insert runs,
				// so no savepoint is needed.
				bool useSavepoints = noTypeMismatch && SqlDialect.IsTransactionAbortedByError && SqlDialect.IsRollbackToSavepointSupported;
				string savepointName = null;
				if (useSavepoints)
				{
					// The name combines this instance's hash with the current ticks so each
					// batch's savepoint is distinct within the transaction.
					savepointName = $"sp_{this.GetHashCode()}_{System.DateTime.Now.Ticks}";
					DataReader.CreateSavepoint(transaction, savepointName, cancellationToken);
				}

				bool insertSuccessful = false;
				if (noTypeMismatch)
				{
					cancellationToken.ThrowIfCancellationRequested();
					insertSuccessful = DoSingleInsert(transaction, batchRange, data, out Exception exc);
					if (!insertSuccessful)
						message = exc.Message;
				}

				// If the insert was run and the database aborts a transaction after errors, commit or roll back and restart the transaction as needed
				if (noTypeMismatch && SqlDialect.IsTransactionAbortedByError)
				{
					if (insertSuccessful)
					{
						// For databases that don't support transactional committas to savepoints and require
						// committing --- since the insert succeeded
						if (!SqlDialect.IsRollbackToSavepointSupported)
						{
							// Without savepoints, each successful batch is committed at once, so a
							// later error that aborts the transaction cannot undo it.
							transaction.Commit();
							DbTransactionUtil.RestartTransaction(connection, ref transaction);
						}
					}
					else
					{
						if (SqlDialect.IsRollbackToSavepointSupported)
						{
							// Rolling back to the savepoint wiil restart the transaction
							// But rolling back may be unsuccessful if the connection is broken (if MySQL connetion all instances are
							// broken and must be re-created). To handle this we check for the connection being null after cancelling
							bool cancelProducedErrors = false;
							// If the connection is already gone, the rollback is not tried and the
							// export fails below.
							if (transaction.Connection != null)
							{
								try
								{
									DataReader.RollbackToSavepoint(transaction, savepointName, cancellationToken);
								}
								catch (Exception exc) when (!(exc is OperationCanceledException))
								{
									cancelProducedErrors = true;
								}
							}
							if (cancelProducedErrors || transaction.Connection == null)
								throw new Exception("Export transaction can't be restarted: " + message);
						}
						else
						{
							// Without savepoints, the rollback discards only this batch, because
							// earlier successful batches were already committed.
							transaction.Rollback();
							DbTransactionUtil.RestartTransaction(connection, ref transaction);
						}
					}

					// The savepoint is released only where it was created and the dialect supports
					// release.
					if (SqlDialect.IsRollbackToSavepointSupported && SqlDialect.IsReleaseSavepointSupported)
						DataReader.ReleaseSavepoint(transaction, savepointName, cancellationToken);
				}

				// Add one error for every row in a batch
				for (int idx = headIndex; idx <= tailIndex; ++idx)
				{
					if (message != null)
						errorColumn.AddError(message);
					else
						errorColumn.Add("");
				}
			}
		}

		/// <summary>
		/// Inserts a range of dataset to the database. Returns true when successful; otherwise false and the exception.
		/// </summary>
		bool DoSingleInsert(DbTransaction transaction, Tuple<int, int> batchRange, InsertCommandData data, out Exception exceptionOrNull)
		{
			int headIndex = batchRange.Item1, tailIndex = batchRange.Item2;

			DbConnection connection = transaction.Connection;
			// Each batch gets its own command bound to the current transaction, which may have
			// been restarted since the last batch.
			using (DbCommand command = connection.CreateCommand())
			{
				command.Transaction = transaction;
				command.CommandTimeout = Connector.CommandTimeout;
				command.CommandText = SqlDialect.GenerateInsertCommand(data, headIndex, tailIndex);
				// Insert failures are returned rather than thrown, so callers can choose to retry,
				// restart or record them.
				try
				{
					command.ExecuteNonQuery();
					exceptionOrNull = null;
					return true;
				}
				catch (Exception exc)
				{
					exceptionOrNull = exc;
					return false;
				}
			}
		}

		/// <summary>
		/// Returns the first incompatible cell, scanning row by row and then mapping by mapping.
		/// Returns null when the whole range fits the target column types.
		/// </summary>
		private static Tuple<int, DbColumnMapping> CheckMismatchColumnType(Tuple<int, int> range, InsertCommandData data)
		{
			Dataset dataset = data.Dataset;
			DbColumnMapping[] mappings = data.ColumnMappings;

			for (int rowIndex = range.Item1; rowIndex <= range.Item2; ++rowIndex)
			{
				for (int mappingIndex = 0; mappingIndex < mappings.Length; ++mappingIndex)
				{
					if (!LiteralsGenerator.IsCellCompatible(dataset.RefCell(mappings[mappingIndex].FieldIndex, rowIndex), mappings[mappingIndex].DbColumnType))
						return new Tuple<int, DbColumnMapping>(rowIndex, mappings[mappingIndex]);
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Options for DatabaseExportDriver.
	/// </summary>
	public struct DatabaseExportDriverOptions
	{
		/// <summary>
		/// Database data reader.
		/// </summary>
		public DataReaderBase DataReader;
		/// <summary>
		/// Name of the table to export to.
		/// </summary>
		public string TableName;
		/// <summary>
		/// Indicates whether columns are mapped explicitly by names.
		/// </summary>
		public bool MapColumnNames;
		/// <summary>
		/// Column mappings whose name pairs declare mapping from DS column names to Db column names
		/// </summary>
		public NamePairCollection ColumnMappings;
		/// <summary>
		/// Number of rows inserted per command.
		/// </summary>
		public int BatchSize;
		/// <summary>
		/// A custom SQL statement to be run before the export.
		/// </summary>
		public string CustomSql;
		/// <summary>
		/// Indicates whether to produce an error if a column in data is of a datatype incompatible with the database type of the column to export to.
		/// </summary>
		public bool FailOnMismatchColumnType;

		/// <summary>
		/// Indicates whether to produce rows with export errors.
		/// </summary>
		public bool CollectResults;

		/// <summary>
		/// Constructs a new DatabaseExportDriverOptions structure from a given export database action, connector and parameters.
		/// </summary>
		public DatabaseExportDriverOptions(ExportDbAction tran, DbDataConnectorBase connector, ParameterCollection parameters)
		{
			if (tran == null)
				throw new ArgumentNullException("tran");
			if (connector == null)
				throw new ArgumentNullException("connector");
			// A new reader is created from the connector for these options.
			this.DataReader = DataAccessorsFactory.CreateReader(connector);
			this.TableName = tran.TableName.GetTextValue(parameters, null, false);
			this.MapColumnNames = tran.ColumnMappingMode == ExportDbColumnMappingMode.Explicit;
			this.ColumnMappings = this.MapColumnNames ? tran.ColumnMappings : null;
			this.CustomSql = tran.UseCustomSql ? DataReader.SqlDialect.InsertParameters(parameters, tran.CustomSql) : null;
			this.BatchSize = tran.BatchSize;
			// Any other failure option means fast mode, which stops on the first failure.
			CollectResults = tran.BatchFailureOption == ExportDbBatchFailureOption.FlagBatches;
			this.FailOnMismatchColumnType = tran.ColumnTypeMismatchOption == ExportDbColumnTypeMismatchOption.FailBatch;
			CheckBatchSizeValidity(this.BatchSize);
		}

		/// <summary>
		/// Constructs a new DatabaseExportDriverOptions structure with mapping done automatically.
		/// </summary>
		public DatabaseExportDriverOptions(
			DbDataConnectorBase connector,
			string tableName,
			int batchSize,
			bool failOnMismatchColumnType,
			ExportDbBatchFailureOption failureOption)
			: this(DataAccessorsFactory.CreateReader(connector), tableName, batchSize, failOnMismatchColumnType, failureOption)
		{
		}

		public DatabaseExportDriverOptions(
			DataReaderBase dataReader,
			string tableName,
			int batchSize,
			bool failOnMismatchColumnType,
			ExportDbBatchFailureOption failureOption)
		{
			if (dataReader == null) throw new ArgumentNullException("dataReader");
			if (tableName == null) throw new ArgumentNullException("tableName");
			this.DataReader = dataReader;
			this.TableName = tableName;
			this.MapColumnNames = false;
			this.ColumnMappings = null;
			this.CustomSql = null;
			this.BatchSize = batchSize;
			CollectResults = failureOption == ExportDbBatchFailureOption.FlagBatches;
			this.FailOnMismatchColumnType = failOnMismatchColumnType;
			CheckBatchSizeValidity(this.BatchSize);
		}

        void CheckBatchSizeValidity(int batchSize)
        {
            // Sizes must be 1 or multiples of 10 so that fast-mode retries can divide by 10. Zero
            // and negative multiples of 10 pass this test and are rejected by the next one.
            if (batchSize != 1 && batchSize % 10 != 0)
                throw new ArgumentException("batchSize must be equal 1 or divisible by 10", "batchSize");
            if(batchSize < 1)
                throw new ArgumentException("batchSize must be >= 1", nameof(batchSize));
		}
    }

	/// <summary>
	/// Timeout exception for export.
	/// </summary>
	public class DatabaseExportTimeoutException : TimeoutException
	{
		/// <summary>
		/// Constructs a new DatabaseExportTimeoutException.
		/// </summary>
		public DatabaseExportTimeoutException()
			: base("The export to the database table has timed out")
		{

		}
	}
}
