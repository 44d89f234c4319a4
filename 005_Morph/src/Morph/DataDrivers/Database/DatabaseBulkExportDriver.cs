/*
 * Exports an in-memory dataset into one database table. The constructor derives a metadata reader
 * and a SQL dialect from the connector in the options. RunBulkExportAsync parses the target table
 * name and gets an exporter, either BigQuery's or a database bulk session. It then runs any custom
 * SQL, matches dataset columns to the table's columns and hands both to the exporter. The exporter
 * is disposed when the run ends, and its string array is returned.
 */
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database.DataConnectors.BigQuery;
using Morph.DataDrivers.Database.DataConnectors.BigQuery.Writing;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataDrivers.Database.Helpers;
using Morph.FSContracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Database
{
	public class DatabaseBulkExportDriver
	{
		private readonly Dataset dataset;
		private readonly DataConnectorBase connector;
		private readonly IMetadataReader metadataReader;
		private readonly SqlDialectBase sqlDialect;
		private readonly DatabaseBulkExportDriverOptions options;

		public DatabaseBulkExportDriver(Dataset dataset, DatabaseBulkExportDriverOptions options)
		{
			this.dataset = dataset ?? throw new ArgumentNullException(nameof(dataset));
			this.connector = options.Connector;
			// The reader and dialect are built once per driver from the same connector, and every
			// run reuses them.
			this.metadataReader = DataAccessorsFactory.CreateMetadataReader(options.Connector);
			this.sqlDialect = DataAccessorsFactory.CreateSqlDialect(options.Connector);
			this.options = options;
		}

		/// <summary>
		/// Gets the dataset for this driver
		/// </summary>
		public Dataset Dataset => this.dataset;

		/// <summary>
		/// Gets the connector used by the driver.
		/// </summary>
		public DataConnectorBase Connector => this.connector;

		public IMetadataReader MetadataReader => this.metadataReader;

		public SqlDialectBase SqlDialect => this.sqlDialect;

		public DatabaseBulkExportDriverOptions Options => this.options;

		public async Task<string[]> RunBulkExportAsync(CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var dbTable = this.SqlDialect.ParseTableName(this.options.TableName);

			// The exporter is created before the custom SQL step because that step runs through
			// it. The using declaration disposes it after the method returns or throws.
			using var bulkExporter = await DatabaseBulkExportDriver.GetBulkExporter(this.Connector, dbTable, this.options.CustomOptions, cancellationToken);

			if (this.options.CustomSql is not null)
			{
				// Only exporters that are CustomSqlExecutor can run custom SQL. Any other exporter
				// throws before column metadata is read or data is sent.
				if (bulkExporter is not CustomSqlExecutor customSqlExecutor)
				{
					throw new Exception($"CustomSql is provided, but {Connector.DisplayName} connector doesn't support this option.");
				}
				// Connectors that are not DbDataConnectorBase pass a timeout of 0.
				var timeout = (this.Connector as DbDataConnectorBase)?.CommandTimeout ?? 0;
				await customSqlExecutor.ExecuteCommandAsync(this.options.CustomSql, timeout, cancellationToken);
			}

			// The mapping is built before the empty check, so table metadata is read and columns
			// are matched even when there are no rows.
			var columnMapping = await GetColumnMappingForBulkExporterAsync(dbTable, cancellationToken);

			// An empty dataset returns an empty array without calling the exporter.
			if (this.Dataset.Length == 0)
				return Array.Empty<string>();

			return await bulkExporter.ExecuteAsync(this.Dataset, columnMapping, cancellationToken);
		}

		private async Task<DbColumnMapping[]> GetColumnMappingForBulkExporterAsync(DbTable dbTable, CancellationToken cancellationToken)
		{
			var dbColumns = await ColumnMapper.GetColumnsByUnqualifiedTableNameAsync(this.MetadataReader, dbTable, cancellationToken);

			DbColumnMapping[] columnMapping;
			// With MapColumnNames, the explicit ColumnMappings decide the pairing. Otherwise
			// columns are matched automatically.
			if (this.options.MapColumnNames)
			{
				columnMapping = ColumnMapper.MatchColumnsWithExplicitMapping(this.Dataset, dbColumns, this.options.ColumnMappings);
			}
			else
			{
				columnMapping = ColumnMapper.MatchColumnsWithAutomaticMapping(this.Dataset, dbColumns);
			}

			return columnMapping;
		}

		private static Task<IBulkExporter> GetBulkExporter(DataConnectorBase connector, DbTable table, IBulkExportCustomOptions options, CancellationToken cancellationToken)
		{
			// BigQuery is checked before the general database case, and its exporter is built
			// synchronously inside a completed task. Any connector that is neither BigQuery nor
			// DbDataConnectorBase throws.
			if (connector is BigQueryDataConnector bigQueryConnector)
			{
				return Task.FromResult(new BigQueryBulkExporter(bigQueryConnector, table) as IBulkExporter);
			}
			if (connector is DbDataConnectorBase dbConnector)
			{
				return BulkExportSession.CreateAsync(dbConnector, table, options, cancellationToken);
			}
			throw new Exception($"{connector.DisplayName} doesn't support bulk export.");
		}
	}
}
