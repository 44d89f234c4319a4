/*
 * Reads Snowflake metadata from INFORMATION_SCHEMA. Tables are filtered by schema through a shared
 * helper, and schemas come from SCHEMATA without privilege filtering. Columns are built with their
 * precision or length appended to the type. Column comments use the shared per-table helper. The
 * reader also reports that one command cannot carry several statements.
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
	public class SnowflakeDataReader : DataReaderBase
	{
		public SnowflakeDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect) { }

		/// <summary>
		/// Fixed to false for this reader, whatever the connector's settings.
		/// </summary>
		public override bool IsMultipleStatementsSupported => false;

		protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
		{
			// TABLE_NAME comes first, and ordinals 0 and 1 pick name and schema
			// out of that shape.
			return SchemaQueries.GetAllowedTables(this, schemasFilter, "select TABLE_NAME as TABLE_NAME, TABLE_SCHEMA as TABLE_SCHEMA, COMMENT as TABLE_COMMENT from INFORMATION_SCHEMA.TABLES", 0, 1, token);
		}

		protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
		{
			return ExecuteReader(
				"SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA", token,
				reader => reader.GetString(0)
			);
		}

		protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
		{
			// Type text is built as in these examples. NUMBER with precision 38 gives
			// "NUMBER(38)". TEXT with zero or missing precision and length 16 gives "TEXT(16)".
			// When both are zero or missing, the type is just "TEXT". Quotes in the name and
			// schema are doubled.
			var query = string.Format("SELECT COLUMN_NAME, CONCAT(DATA_TYPE, IFF(NUMERIC_PRECISION <> 0, '(' || NUMERIC_PRECISION || ')', IFF(CHARACTER_MAXIMUM_LENGTH <> 0, '(' || CHARACTER_MAXIMUM_LENGTH || ')', ''))) as DATA_TYPE, COMMENT FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '{0}' AND TABLE_SCHEMA = '{1}' ORDER BY ORDINAL_POSITION;", table.Name?.Replace("'", "''"), table.Schema?.Replace("'", "''"));
			// Ordinals 0, 1 and 2 map to column name, the built type text and COMMENT.
			return SchemaQueries.GetColumns(this, query, 0, 1, 2, token);
		}

		public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
		{
			return SchemaQueries.GetColumnCommentsForTable(this, table, token);
		}
	}
}
