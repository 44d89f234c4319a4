/*
 * Loads a dataset into a SQL Server table with SqlBulkCopy inside a single transaction. Rows are
 * streamed from a DatasetDataReader, and each mapping's field name is linked to its column name.
 * The transaction is committed on success and rolled back on any failure, including cancellation,
 * before the exception is rethrown.
 */
using Microsoft.Data.SqlClient;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Database.BulkExport
{
	public class SqlServerBulkExporter : IBulkExporter
	{
		private readonly SqlConnection _connection;
		private readonly string _wrappedTargetTableName;
		private readonly SqlServerBulkExporterOptions _options;
		public SqlServerBulkExporter(SqlConnection connection, string wrappedTargetTableName, SqlServerBulkExporterOptions options)
		{
			if(connection == null)
				throw new ArgumentNullException("connection");
			StringUtil.EnsureNonEmptyStringArgument(wrappedTargetTableName, "wrappedTargetTableName");
			_connection = connection;
			_wrappedTargetTableName = wrappedTargetTableName;
			_options = options;
		}
		public async Task<string[]> ExecuteAsync(Dataset dataset, DbColumnMapping[] columnMappings, CancellationToken cancellationToken)
		{
			SqlBulkCopyOptions bulkCopyOpts = 0; ;
			if(_options.CheckConstraints)
				bulkCopyOpts |= SqlBulkCopyOptions.CheckConstraints;
			if(_options.TableLock)
				bulkCopyOpts |= SqlBulkCopyOptions.TableLock;
			// BeginTransaction needs an already-open connection. The bulk copy joins this
			// transaction, so a failure in any batch undoes every batch.
			using var transaction = _connection.BeginTransaction();
			using(var bcp = new SqlBulkCopy(_connection, bulkCopyOpts, transaction))
			using(var reader = new DatasetDataReader(dataset, columnMappings))
			{
				bcp.DestinationTableName = _wrappedTargetTableName;
				// When the batch size is zero or negative, SqlBulkCopy keeps its default batching.
				if(_options.BatchSize > 0)
					bcp.BatchSize = _options.BatchSize;
				bcp.BulkCopyTimeout = _options.Timeout;
				// With streaming enabled, rows are read from the reader as they are sent instead
				// of all being buffered in memory first.
				bcp.EnableStreaming = true;

				foreach(var map in columnMappings)
				{
					bcp.ColumnMappings.Add(map.FieldName, map.DbColumnName);
				}

				try
				{
					await bcp.WriteToServerAsync(reader, cancellationToken);
					transaction.Commit();
				}
				catch(Exception ex)
				{
					// The rollback happens before the bare throw, which rethrows the original
					// exception with its stack trace intact.
					DbTransactionUtil.RollbackTransaction(transaction, "Error loading dataset into table", ex);
					throw;
				}
			}
			return Array.Empty<string>();
		}
	}
}
