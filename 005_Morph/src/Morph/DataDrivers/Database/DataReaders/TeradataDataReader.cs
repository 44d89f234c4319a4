/*
 * Reads Teradata metadata, with behavior that branches on whether Connector is a
 * TeradataDataConnector. That connector gets true for the table flag, two-part column restrictions
 * and its own field ordinals for types and comments. Any other connector gets false, three-part
 * restrictions and the ordinals used by SAP IQ. Truncation deletes all rows instead.
 * CheckAnsiTransactionMode runs the dialect's help-session command on a connection the caller
 * supplies.
 */
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database.Helpers;
using System;
using System.Collections.Generic;
using System.Data.Common;
using DbColumn = Morph.CSContracts.Database.DbColumn;
using System.Threading;

namespace Morph.DataDrivers.Database.DataReaders
{
	public class TeradataDataReader : DataReaderBase
	{
		public TeradataDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect) { }

		protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
		{
			bool useRestrictions = this.Connector is TeradataDataConnector;
			using var connection = CreateConnection();
			return SchemaQueries.GetTables(connection, schemasFilter, token, null, useRestrictions);
		}

		protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
		{
			return ExecuteReader(
				"SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA", token,
				reader => reader.GetString(0)
			);
		}

		public override string[] GetColumnsSchemaRestrictions(DbTable table)
		{
			// The restriction array gives schema then table for this connector. For others, a
			// leading null catalog entry comes first.
			if (this.Connector is TeradataDataConnector)
			{
				return new string[] { table.Schema, table.Name };
			}
			else
			{
				return new string[] { null, table.Schema, table.Name };
			}
		}

		protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
		{
			using var connection = CreateConnection();
			// This connector reads the column at field 3 and the type at field 7, with no third
			// ordinal. Other connectors use fields 3, 5 and 6.
			return this.Connector is TeradataDataConnector
				? SchemaQueries.GetColumnsFromSchemaReader(connection, this, table, 3, 7, null, token)
				: SchemaQueries.GetColumnsFromSchemaReader(connection, this, table, 3, 5, 6, token);
		}

		public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
		{
			using var connection = CreateConnection();
			var restrictions = GetColumnsSchemaRestrictions(table);
			// Comments are read from field 13 for this connector and from field 11 for others,
			// always with the column at field 3.
			var columnFieldIndex = this.Connector is TeradataDataConnector ? 13 : 11;
			return SchemaQueries.GetColumnCommentsFromSchemaReader(connection, restrictions, 3, columnFieldIndex, token);
		}

		public override void TruncateTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
		{
			// Truncate is carried out as a delete of every row. The no-table action and timeout
			// pass through, and the delete cannot be cancelled.
			DeleteAllFromTable(table, noTableAction, timeout, CancellationToken.None);
		}

		/// <summary>
		/// Checks whether the given connection uses Ansi transaction mode.
		/// </summary>
		/// <param name="connection">The database connection to check.</param>
		/// <param name="cancellationToken">A cancellation token to cancel the operation.</param>
		/// <returns>True if the connection uses Ansi transaction mode; otherwise, false.</returns>
		public bool CheckAnsiTransactionMode(DbConnection connection, CancellationToken cancellationToken)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));
			// The help-session command comes only from TeradataDialect, so any other dialect is
			// rejected before the query runs.
			var dialect = SqlDialect as TeradataDialect ?? throw new InvalidOperationException("SqlDialect is not TeradataDialect");
			using var dataReader = this.ExecuteReaderOnConnection(connection, dialect.GenerateHelpSessionCommand(), cancellationToken);
			// Only the first row is read, and the value is looked up by column name rather than by
			// position.
			dataReader.Read();
			string transactionMode = dataReader.GetString(dataReader.GetOrdinal("Transaction Semantics"));
			// The comparison is exact and case-sensitive, so any other text, including "ANSI",
			// gives false.
			return (transactionMode == "Ansi");
		}
	}
}
