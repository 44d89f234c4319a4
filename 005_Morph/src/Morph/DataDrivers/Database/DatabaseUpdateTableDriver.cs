/*
 * Updates rows of a database table from a dataset inside one transaction, sending the rows as
 * batched UPDATE statements built by the reader's SQL dialect. RunUpdateAsync checks the dialect
 * and batch size, runs any custom SQL, prepares a DbUpdateContext and starts the transaction.
 * RunUpdatesInBatches walks the row range block by block, and RunSingleBatchUpdate builds and runs
 * each block's SQL. When a block fails, it is retried with a batch size ten times smaller until a
 * single row can be named in the error. The transaction is passed by reference so that a restarted
 * transaction is the one later committed and disposed.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.DataDrivers.Database.Helpers;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database.DataReaders;

namespace Morph.DataDrivers.Database
{
	public class DatabaseUpdateTableDriver
	{
		private readonly DbDataConnectorBase connector;

		private readonly DataReaderBase reader;

		private readonly SqlDialectBase dialect;

		private readonly CancellationToken token;

		public DbDataConnectorBase Connector
		{
			get
			{
				return connector;
			}
		}

		public DataReaderBase DataReader
		{
			get
			{
				return reader;
			}
		}

		public SqlDialectBase SqlDialect
		{
			get
			{
				return dialect;
			}
		}

		public CancellationToken CancellationToken
		{
			get
			{
				return token;
			}
		}

		/// <summary>
		/// The answer comes only from the reader's multiple-statement flag, so it holds for every
		/// connection of that reader.
		/// </summary>
		public static bool IsBatchedUpdateSupported(DataReaderBase reader)
		{
			if (reader == null) throw new System.ArgumentNullException("reader");
			return reader.IsMultipleStatementsSupported;
		}

		public DatabaseUpdateTableDriver(DataReaderBase dataReader, CancellationToken token)
		{
			if (dataReader == null) throw new System.ArgumentNullException("dataReader");
			this.reader = dataReader;
			// The connector and dialect are copied from the reader once, so all three stay
			// consistent for the driver's lifetime.
			this.connector = dataReader.Connector;
			this.dialect = dataReader.SqlDialect;
			this.token = token;
		}

		public async Task RunUpdateAsync(Dataset dataset, UpdateDbAction action, ParameterCollection parameters)
		{
			// Cancellation is checked before any connection is opened.
			CancellationToken.ThrowIfCancellationRequested();

			// check support for batching
			DatabaseUtil.ForbidDialects(this.SqlDialect,
				typeof(AthenaDialect),
				typeof(BigQueryDialect),
				typeof(DatabricksDialect),
				typeof(DenodoDialect),
				typeof(HiveDialect),
				typeof(OtherSqlDialect));

            // A batch size of 1 is always accepted; any other size needs a reader that can run
            // several statements in one command.
            if (action.BatchSize != 1 && !IsBatchedUpdateSupported(this.DataReader))
            {
                throw new System.Exception(this.SqlDialect.GetDisplayName() + " doesn't support multiple SQL statements in a single SQL command. Please set 'Batch size' to 1(default) and try again.");
            }

			using (DbConnection conn = connector.CreateConnection())
			{
				conn.Open();
				// Custom SQL runs on the open connection before the transaction begins, so it is
				// not rolled back if the update fails.
				if (action.UseCustomSql)
					RunCommand(conn, SqlDialect.InsertParameters(parameters, action.CustomSql));

				DbUpdateContext context = await DbUpdateContext.PrepareAsync(dataset, DataReader, action, parameters, CancellationToken);

				// An empty dataset returns after the custom SQL and context preparation, without
				// starting a transaction.
				if (dataset.Length == 0)
					return;

                // start the transaction
                var trans = conn.BeginTransaction();
                try
                {
                    // The range is inclusive at both ends, so a dataset of 50 rows gives (0, 49).
                    Tuple<int, int> range = new Tuple<int, int>(0, dataset.Length - 1);

                    try
                    {
                        // Passing trans by reference lets a transaction restarted during retries
                        // replace this variable, so Commit and Dispose act on it.
                        RunUpdatesInBatches(ref trans, range, action.BatchSize, context, false);
                        trans.Commit();
                    }
                    catch (System.OperationCanceledException)
                    {
                        // On cancellation the rollback is attempted without its errors replacing
                        // the cancellation, which is rethrown as is.
                        DbTransactionUtil.TryRollbackTransaction(trans);
                        throw;
                    }
                    catch (System.Exception ex)
                    {
                        DbTransactionUtil.RollbackTransaction(trans, connector.GetDisplayName(), ex);
                        throw;
                    }
                }
                finally
                {
                    trans?.Dispose();
                }
			}
		}

		private void RunCommand(DbConnection connection, string sql)
		{
			try
			{
				DataReader.RunCommandOnConnection(connection, sql, Connector.CommandTimeout, false, CancellationToken);
			}
            catch (System.OperationCanceledException)
            {
                throw;
            }
			catch (System.Exception ex)
			{
				throw new System.Exception("Failed to run an update command. " + ex.Message, ex.InnerException);
			}
		}

        /// <summary>
		/// Runs updates in batches. In case of errors decreases batch size recursively and try again.
		/// </summary>
        private void RunUpdatesInBatches(ref DbTransaction transaction, Tuple<int, int> range, int batchSize, DbUpdateContext context, bool retried)
        {
			// The connection is captured before any retry, because a restarted transaction must be
			// opened on the same connection.
			DbConnection conn = transaction.Connection;
			foreach (Tuple<int, int> block in DatabaseUtil.GenerateBatches(range, batchSize))
			{
				this.CancellationToken.ThrowIfCancellationRequested();
                int position = block.Item1;
                Exception ex;
				// The type check runs only on the first pass, so blocks reached through a retry
				// skip it and are sent as they are.
				if (context.ContinueOnTypeMismatch && !retried)
				{
					// The first time the data type doesn't match the column SQL type, raise an error
					// The second time just do the best effort to update the DB data for this batch
					(int RowIndex, string Column, DbColumnType DbColumnType)? err = CellTypeMatchesColumn(block, context);
					if (err != null)
					{
						string message = "Unable to update " + ContractsUtil.RowNumberFromIndex(err.Value.RowIndex).ToLower() + ". " +
							"Value in column " + StringUtil.InBrackets(err.Value.Column) + " can't be coerced to the matching " +
							err.Value.DbColumnType + " type";
						throw new Exception(message);
					}
				}
				// result is true when the block failed.
				bool result = !RunSingleBatchUpdate(transaction, block, context, out ex);
				if (result)
				{
					// A null Connection means the transaction can no longer be used, so retrying
					// in it would be pointless.
					if (transaction.Connection == null)
						throw new Exception("The transaction was rolled back. " + ex.Message);
					// At size 1 the failed block is a single row, so it is reported by its row
					// number instead of being split further.
					if (batchSize == 1)
						throw new System.Exception("Unable to update " + ContractsUtil.RowNumberFromIndex(position).ToLower() + ". " + ex.Message);

					// Restart the transaction if it was aborted with an error
					if (SqlDialect.IsTransactionAbortedByError)
					{
						// On dialects where an error aborts the transaction, it is rolled back and
						// reopened before the retry.
						transaction.Rollback();
						DbTransactionUtil.RestartTransaction(conn, ref transaction);
					}

					// Retry the failed batch, reducing the batch size exponentially
					RunUpdatesInBatches(ref transaction, block, Math.Max(1, batchSize / 10), context, true);
					throw new System.Exception("Unable to update rows " + (block.Item1 + 1) + "-" + (block.Item2 + 1) + ". " + ex.Message);
				}
			}
        }

		/// <summary>
		/// Runs the update of the batch of rows specifed by the range range within the transaction trans. Range is [x1; x2]
		/// </summary>
        private bool RunSingleBatchUpdate(DbTransaction trans, Tuple<int, int> range, DbUpdateContext context, out Exception ex)
        {
        	ex = null;
            var position = range.Item1;
            var endIndex = range.Item2;
            StringBuilder sb = new StringBuilder();
            for (int i = position; i <= endIndex; i++)
            {
            	// columnValues and rowValues both come from the context for row i; rows whose
            	// value list is empty are skipped entirely.
            	var columnValues = context.BuildRowLiterals(i, dialect);
            	var rowValues = context.BuildNonEmptyLiterals(i, SqlDialect, context.SkipEmptyValues);
                if (rowValues.Count == 0)
                    continue;
				dialect.GenerateUpdateCommand(sb, context.Table, columnValues, rowValues);
                if (position != endIndex)
                    sb.Append(';');
            }
            // A block whose rows were all skipped counts as a success without any command being
            // run.
            if(sb.Length == 0)
                return true;
            if (position != endIndex)
            	dialect.WrapMultipleSqlStatementsIfRequired(sb);
            try
            {
            	DataReader.RunCommandOnTransaction(trans, sb.ToString(), Connector.CommandTimeout, false, CancellationToken);
                return true;
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation propagates; every other error is handed back through ex so the
                // caller can split the block.
                throw;
            }
            catch (System.Exception exception)
            {
                ex = exception;
                return false;
            }
        }

		/// <summary>
		/// Returns the first cell in the range, scanning row by row and then by mapping order, that
		/// cannot be coerced to its mapped column type, or null when every cell fits.
		/// </summary>
		private static (int RowIndex, string Column, DbColumnType DbColumnType)? CellTypeMatchesColumn(Tuple<int, int> range, DbUpdateContext context)
		{
			Dataset data = context.SourceDataset;
			var mappings = context.ColumnMappings;

            // Indices are zero-based at the top of the method
            var from = range.Item1;
            var till = range.Item2;
			for (int i = from; i <= till; i++)
			{
				for (int j = 0; j < mappings.Length; j++)
				{
					var columnIndex = mappings[j].FieldIndex;
					// The dataset is indexed as column then row, with the column taken from the
					// mapping's FieldIndex.
					if (LiteralsGenerator.IsCellCompatible(data.RefCell(columnIndex, i), mappings[j].DbColumnType) == false)
						return (i, data.Fields[columnIndex].Name, mappings[j].DbColumnType);
				}
			}
			return null;
		}
	}
}
