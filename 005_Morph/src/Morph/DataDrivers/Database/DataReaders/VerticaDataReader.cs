/*
 * Reads Vertica metadata. Tables come from the shared schema helper on a per-call connection.
 * Schemas are merged from the public and native schema catalogs. Columns are read with a direct
 * query on the columns catalog.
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
	public class VerticaDataReader : DataReaderBase
	{
		public VerticaDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect) { }

		protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
		{
			using var connection = CreateConnection();
			return SchemaQueries.GetTables(connection, schemasFilter, token, null, false);
		}

		protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
		{
			// UNION merges the two catalogs and drops duplicate names, and ORDER BY sorts the
			// combined list.
			return ExecuteReader(
				"SELECT schema_name AS SCHEMA_NAME FROM SCHEMATA UNION SELECT schema_name AS SCHEMA_NAME FROM V_INTERNAL.NATIVE_SCHEMATA ORDER BY SCHEMA_NAME", token,
				reader => reader.GetString(0)
			);
		}

		protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
		{
			// Quotes in the name and schema are doubled. Ordinals 0, 1 and 2 map to column_name,
			// data_type and comment, ordered by ordinal_position.
			var query = string.Format("SELECT column_name, data_type, comment FROM columns WHERE table_name = '{0}' and table_schema='{1}' ORDER BY ordinal_position;", table.Name?.Replace("'", "''"), table.Schema?.Replace("'", "''"));
			return SchemaQueries.GetColumns(this, query, 0, 1, 2, token);
		}
	}
}
