/*
 * Reads SAP IQ metadata. Tables and schemas are found the same way as for SAP HANA, through
 * SYS.SCHEMAS rows with privileges. Columns and column comments come from the provider's schema
 * collection instead, read at fixed field ordinals. Each method opens and disposes its own
 * connection.
 */
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database.Helpers;
using System.Collections.Generic;
using System.Data.Common;
using DbColumn = Morph.CSContracts.Database.DbColumn;
using System.Threading;

namespace Morph.DataDrivers.Database.DataReaders
{
	public class SapIqDataReader : DataReaderBase
	{
		public SapIqDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect) { }

		protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
		{
			using var connection = CreateConnection();
			return SchemaQueries.GetTables(connection, schemasFilter, token, null, false);
		}

		protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
		{
			return ExecuteReader(
				"SELECT SCHEMA_NAME FROM SYS.SCHEMAS WHERE HAS_PRIVILEGES = 'TRUE' ORDER BY SCHEMA_NAME", token,
				reader => reader.GetString(0)
			);
		}

		protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
		{
			using var connection = CreateConnection();
			// Fields 3, 5 and 6 of each schema row are the positions handed to the shared helper
			// for the column's fields.
			return SchemaQueries.GetColumnsFromSchemaReader(connection, this, table, 3, 5, 6, token);
		}

		public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
		{
			using var connection = CreateConnection();
			// Restrictions follow catalog, schema, table order. The null first entry leaves the
			// catalog unrestricted. Field 3 is read as the column and field 11 as its comment.
			var restrictions = new string[] { null, table.Schema, table.Name };
			return SchemaQueries.GetColumnCommentsFromSchemaReader(connection, restrictions, 3, 11, token);
		}
	}
}
