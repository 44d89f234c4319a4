using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.BulkExport;
using Morph.DataDrivers.Database.DataReaders;
using Morph.FSContracts;
using System;
using System.Data.Common;
using System.Data.Odbc;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Bulk exporter implementation that uses DbConnection and DataReaderBase
/// </summary>
internal sealed class BulkExportSession : IBulkExporter, CustomSqlExecutor, IDisposable
{
	private readonly DbConnection connection;
	private readonly DataReaderBase dataReader;
	private readonly IBulkExporter exporter;

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="connection">Destination</param>
	/// <param name="dataReader">Source</param>
	/// <param name="exporter">Inner actual implementation</param>
	private BulkExportSession(DbConnection connection, DataReaderBase dataReader, IBulkExporter exporter)
	{
		if (connection == null)
			throw new ArgumentNullException(nameof(connection));
		if (dataReader == null)
			throw new ArgumentNullException(nameof(dataReader));
		if (exporter == null)
			throw new ArgumentNullException(nameof(exporter));
		// All three dependencies are required; a session is never built with a missing part.
		this.dataReader = dataReader;
		this.connection = connection;
		this.exporter = exporter;
	}

	/// <summary>
	/// Fabric method returning an exporter implementation depending on the type of the specified data connector
	/// </summary>
	/// <param name="dbDataConnector">A Morph database data connector</param>
	/// <param name="table">Destination table</param>
	/// <param name="options">Additional export options</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>IBulkExporter implementation</returns>
	public static async Task<IBulkExporter> CreateAsync(DbDataConnectorBase dbDataConnector, DbTable table,
		IBulkExportCustomOptions options,
		CancellationToken cancellationToken)
	{
		// The connection is opened before the exporter is built, so exporters receive a live
		// connection.
		var connection = dbDataConnector.CreateConnection();
		try
		{
			await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
			var dataReader = DataReadersFactory.CreateReader(dbDataConnector);
			var inner = CreateExporter(connection, dataReader, table, options);
			return new BulkExportSession(connection, dataReader, inner);
		}
		catch (Exception)
		{
			// Any failure after creation, including cancellation or unsupported dialect, disposes
			// the connection before rethrowing so it does not leak.
			connection.Dispose();
			throw;
		}
	}

	/// <summary>
	/// Fabric method that returns an actual implementation of the IBulkExporter interface
	/// </summary>
	/// <param name="connection">Destination connection</param>
	/// <param name="dataReader">Source data reader</param>
	/// <param name="table">Destination table</param>
	/// <param name="options">Per DBMS export options</param>
	internal static IBulkExporter CreateExporter(DbConnection connection, DataReaderBase dataReader, DbTable table, IBulkExportCustomOptions options)
	{
		// ReSharper disable once PossibleInvalidCastException
		int timeout = dataReader.Connector.ExportTimeout;
		// The concrete connection type selects the exporter; the order matters only for ODBC,
		// which is accepted only when paired with a Snowflake reader.
		switch (connection)
		{
			case Microsoft.Data.SqlClient.SqlConnection sqlConnection:
				string sqlTable = dataReader.SqlDialect.WrapDbTableName(table);
				// SQL Server requires its own options type; any other options instance, including
				// null, is rejected.
				if (options is not BulkExportSqlServerOptions sqlOptions) throw new ArgumentException("please specify a proper bulk insert options instance", nameof(options));
				SqlServerBulkExporterOptions exporterOpts;
				// Batch size is fixed at zero here rather than taken from the options.
				exporterOpts.BatchSize = 0;
				exporterOpts.CheckConstraints = sqlOptions.CheckConstraints;
				exporterOpts.TableLock = sqlOptions.TableLock;
				exporterOpts.Timeout = timeout;
				return new SqlServerBulkExporter(sqlConnection, sqlTable, exporterOpts);
			case Npgsql.NpgsqlConnection pgConnection:
				return new PostgreSqlBulkExporter(pgConnection, table, timeout);
			case Oracle.ManagedDataAccess.Client.OracleConnection oracleConnection:
				// Oracle ignores the supplied options and receives the default value; the cast
				// requires the reader to be an OracleDataReader.
				return new OracleBulkExporter(oracleConnection, (OracleDataReader)dataReader, table, options: default, timeout);
			case Snowflake.Data.Client.SnowflakeDbConnection snowflakeConnection:
				return new SnowflakeBulkExporter(snowflakeConnection, (SnowflakeDataReader)dataReader, table, timeout);
			case OdbcConnection odbcConnection when dataReader is SnowflakeDataReader sfDataReader:
				return new SnowflakeBulkExporter(odbcConnection, sfDataReader, table, timeout);
		}
		// Reached for any connection type not matched above, including ODBC with a non-Snowflake
		// reader.
		throw new UnsupportedSqlDialectException(dataReader.SqlDialect);
	}

	/// <summary>
	/// Returns data to a database
	/// </summary>
	/// <param name="dataset">Dataset</param>
	/// <param name="mappings">Columns mapping</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Array of column names that could not be written</returns>
	public Task<string[]> ExecuteAsync(Dataset dataset, DbColumnMapping[] mappings, CancellationToken cancellationToken) =>
		exporter.ExecuteAsync(dataset, mappings, cancellationToken);

	/// <summary>
	/// Executes SQL code in destination database
	/// </summary>
	/// <param name="code">SQL code</param>
	/// <param name="timeout">Timeout in seconds</param>
	/// <param name="cancellationToken">Cancellation token</param>
	public Task ExecuteCommandAsync(string code, int timeout, CancellationToken cancellationToken)
	{
		// Empty code is rejected before reaching the connection.
		StringUtil.EnsureNonEmptyStringArgument(code, nameof(code));
		// The command runs synchronously and failures do not throw, so the returned task is
		// already complete whether or not the command succeeded.
		dataReader.RunCommandOnConnection(connection, code, timeout, throwExceptionOnFail: false, cancellationToken);
		return Task.CompletedTask;
	}

	/// <summary>
	/// Just Dispose()
	/// </summary>
	public void Dispose()
	{
		// Only the connection is disposed; the inner exporter and data reader are not disposed
		// here.
		connection.Dispose();
	}
}
