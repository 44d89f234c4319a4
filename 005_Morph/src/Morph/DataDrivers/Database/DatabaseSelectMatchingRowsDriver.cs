using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataDrivers.Database.Helpers;
using Morph.FSContracts;

namespace Morph.DataDrivers.Database {
	/// <summary>
	/// Loads rows that match key values of a dataset from a database table
	/// using a proper optimized database driver.
	/// </summary>
	public class DatabaseSelectMatchingRowsDriver {

		readonly DbDataConnectorBase connector;
		readonly DataReaderBase dataReader;
		readonly SqlDialectBase dialect;
		readonly DatabaseSelectMatchingRowsOptions options;

		public DatabaseSelectMatchingRowsDriver(DataReaderBase dataReader, DatabaseSelectMatchingRowsOptions options) {
			if(dataReader == null) {
				throw new ArgumentNullException(nameof(dataReader));
			}
			this.dataReader = dataReader;
			this.connector = dataReader.Connector;
			this.dialect = dataReader.SqlDialect;
			this.options = options;
		}

		/// <summary>Loads data from input table</summary>
		public DbDataset RunSelect(Dataset dataset, CancellationToken cancellationToken) {
			cancellationToken.ThrowIfCancellationRequested();

			// Hive and the generic dialect are rejected before any metadata query is run.
			DatabaseUtil.ForbidDialects(dialect, typeof(OtherSqlDialect), typeof(HiveDialect));

			// Parse table name
			var parsedTableName = dialect.ParseTableName(options.TableName);

			// Get columns
			var dbColumns = dataReader.GetColumns(parsedTableName, cancellationToken);

			// Filter DB columns
			DatabaseUtil.FilterDbColumns(dbColumns, options.SelectedColumns);

			// Extract matching key values
			var mapData = MatchedKeysData.Create(dataset, options.MatchedColumns, dbColumns, cancellationToken);

			// Check data types
			var colTypes = mapData.DbColumnTypes;
			bool supportsJson = dialect.IsExtendedDbColumnTypeSupported(DbColumnTypeExtended.JSON);
			// The key values are validated against the database column types before any SQL is
			// built. Whether null keys are accepted depends on the dialect.
			DbColumnValueValidator.ValidateDataset(mapData.Keys, colTypes, dialect.IsNullAllowedInMatching, supportsJson, cancellationToken);
			
			// Calculate batch size for the SQL dialect
			var batchSize = DatabaseUtil.CalculateBatchSize(dialect, mapData.MatchingColumns.Length);

			// Execute queries
			return RunSelect(parsedTableName, mapData, batchSize, cancellationToken);
		}

		DbDataset RunSelect(
			DbTable table, MatchedKeysData mapData,
			int batchSize, CancellationToken cancellationToken) {

			using(var conn = dataReader.CreateConnection()) {
				conn.Open();
				BufferedDbReader wr = null;
				try {
					// Handle empty key collections: return empty result
					if(mapData.Keys.Length == 0) {
						var zeroRowsQuery = dialect.GenerateSelectZeroRowsQuery(table, options.SelectedColumns);
						using(var reader = dataReader.ExecuteReaderOnConnection(conn, zeroRowsQuery, cancellationToken)) {
							// The reader is disposed right after this block, so the buffered
							// reader has to take the schema when it is constructed.
							wr = new BufferedDbReader(reader, dataReader.DateTimeOffsetMode);
						}
					}
					// Handle non-empty key collections: split keys into batches and make multiple request
					else {
						var batches = DatabaseUtil.GenerateBatches(mapData.Keys.Length, batchSize);
						foreach(var batch in batches) {
							cancellationToken.ThrowIfCancellationRequested();

							// Generate query
							var fromId = batch.Item1;
							var toId = batch.Item2;
							string query;
							// With a single matching column a compact IN list is used. Composite
							// keys need per-row conditions in a WHERE clause.
							if(mapData.MatchingColumns.Length == 1) {
								// Special condition with "IN" clause
								query = dialect.GenerateSelectMatchingRowsWithWhereInQuery(
										table, mapData.Keys.Fields[0], options.SelectedColumns,
										fromId, toId, mapData.DbColumns[0]);
							} else {
								// Common condition based on WHERE clause
								query = dialect.GenerateSelectMatchingRowsWithWhereQuery(
										table, mapData.Keys, options.SelectedColumns,
										fromId, toId, mapData.DbColumns);
							}

							// Execute query
							using(var reader = dataReader.ExecuteReaderOnConnection(conn, query, cancellationToken)) {
								// Flush the output to the buffered reader
								if(wr == null) {
									wr = new BufferedDbReader(reader, dataReader.DateTimeOffsetMode);
								}
								wr.AppendRows(dialect, reader, cancellationToken);
							}
						}
					}

					// Done. Get the result

					return wr.BuildDbDataset(cancellationToken);


				} finally {
					// The buffered reader is disposed whether the select succeeds or fails; a
					// result built from it is returned before this runs.
					if(wr != null) {
						wr.Dispose();
					}
					
				}
			}
		}
	}

	/// <summary>
	/// Options for <see cref="DatabaseSelectMatchingRowsDriver"/>
	/// </summary>
	public struct DatabaseSelectMatchingRowsOptions {

		/// <summary>
		/// Name of the table to select rows from. Must be escaped if contains spaces
		/// </summary>
		public string TableName;

		/// <summary>
		/// A name-value pair collection representing matched columns
		/// </summary>
		public NamePairCollection MatchedColumns;

		/// <summary>
		/// Names of columns to select.
		/// <para>Table keys, if not included in this collection, are added automatically.</para>
		/// <para>To select all columns, use an empty collection.</para>
		/// </summary>
		public ICollection<string> SelectedColumns;

		public DatabaseSelectMatchingRowsOptions(SelectDbRowsAction action, ParameterCollection parameters, MetaDataset metaDataset) {
			if(action == null) {
				throw new ArgumentNullException(nameof(action));
			}
			if(parameters == null) {
				throw new ArgumentNullException(nameof(parameters));
			}
			if(metaDataset == null) {
				throw new ArgumentNullException(nameof(metaDataset));
			}
			TableName = action.TableName.GetTextValue(parameters, metaDataset, false);
			MatchedColumns = action.MatchingColumns;
			SelectedColumns = action.DbColumnNames;
		}

		/// <summary>
		/// Creates a new instance of <see cref="DatabaseSelectMatchingRowsOptions"/>
		/// </summary>
		public DatabaseSelectMatchingRowsOptions(string tableName, NamePairCollection matchedColumns, ICollection<string> selectedColumns) {
			StringUtil.EnsureNonEmptyStringArgument(tableName, nameof(tableName));
			if(matchedColumns == null) {
				throw new ArgumentNullException(nameof(matchedColumns));
			}
			if(selectedColumns == null) {
				throw new ArgumentNullException(nameof(selectedColumns));
			}
			this.TableName = tableName;
			this.MatchedColumns = matchedColumns;
			this.SelectedColumns = selectedColumns;
		}

	}
}
