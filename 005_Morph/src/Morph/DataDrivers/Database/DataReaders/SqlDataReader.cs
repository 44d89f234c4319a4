/*
 * Reads SQL Server metadata. Tables come from the shared helper, with its flag set only when the
 * connection is a SqlClient SqlConnection. Schemas come from INFORMATION_SCHEMA.SCHEMATA, and
 * column comments from column-level extended properties. Two private helpers turn data-reader rows
 * and schema-table rows into DbColumn values. The schema-row helper resolves its field indexes
 * once and returns a closure that reuses them for each row.
 */
using Microsoft.Data.SqlClient;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DbColumn = Morph.CSContracts.Database.DbColumn;
using System.Threading;

namespace Morph.DataDrivers.Database.DataReaders
{
	public partial class SqlDataReader : DataReaderBase
	{
		public SqlDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect) { }

		protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
		{
			using var connection = CreateConnection();
			// The flag depends on the runtime type returned by CreateConnection, so other
			// providers behind this reader get false.
			return SchemaQueries.GetTables(connection, schemasFilter, token, null, connection is SqlConnection);
		}

		protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
		{
			return ExecuteReader(
				"SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA", token,
				reader => reader.GetString(0)
			);
		}

		public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
		{
			// Despite its name, this variable holds a complete query. CROSS APPLY keeps only
			// columns that have extended properties, and a column appears once per property it
			// has. Each value is cast to nvarchar(max) so it can be read as text. Quotes in the
			// table name and schema are doubled.
			var restrictions = $"SELECT COLUMN_NAME, CAST(extended_properties.value AS nvarchar(max)) AS COMMENTS FROM INFORMATION_SCHEMA.COLUMNS CROSS APPLY sys.fn_listextendedproperty(default, 'SCHEMA', information_schema.columns.table_schema, 'TABLE', information_schema.columns.table_name, 'COLUMN', information_schema.columns.column_name) extended_properties WHERE TABLE_NAME = '{table.Name?.Replace("'", "''")}' AND TABLE_SCHEMA = '{table.Schema?.Replace("'", "''")}'";
			// Ordinal 0 is read as the column name and ordinal 1 as the comment.
			return SchemaQueries.ReadColumnComments(this, restrictions, 0, 1, token);
		}

		private DbColumn FromDataReader(DbDataReader reader)
		{
			return DbColumn.FromDataReader(reader, SqlDialect, 0, 1, null);
		}

		private Func<DataRow, DbColumn> CreateFromSchemaRowFactory(DataTable schemaTable)
		{
			// Providers name schema-table columns differently, so each index is looked up under
			// one name and then the other. IndexOf returns -1 when a name is absent.
			var columnNameIndex = schemaTable.Columns.IndexOf("ColumnName");
			if (columnNameIndex < 0)
			{
				columnNameIndex = schemaTable.Columns.IndexOf("COLUMN_NAME");
			}

			var dataTypeNameIndex = schemaTable.Columns.IndexOf("DatabaseTypeName");
			if (dataTypeNameIndex < 0)
			{
				dataTypeNameIndex = schemaTable.Columns.IndexOf("DATA_TYPE");
			}

			// If either index is missing, every row becomes a Text column named from field 3, with
			// an empty third value.
			if (columnNameIndex < 0 || dataTypeNameIndex < 0)
			{
				// some SchemaOnly queries do not provide metadata
				// in this case the metadata is not available, so we provide a fallback behavior:
				return row => new DbColumn(row[3].ToString(), DbColumnType.Text, string.Empty);
			}
			else
			{
				// The resolved indexes are captured by the closure, so the name lookup happens
				// once per schema table, not once per row.
				return row => DbColumn.FromDataRow(row, SqlDialect, 3, columnNameIndex, dataTypeNameIndex);
			}
		}
	}
}
