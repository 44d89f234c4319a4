/*
 * Reads SAP HANA catalog metadata for the base reader. Tables and views come from the shared
 * schema helper on a connection opened and disposed per call. Schemas come from SYS.SCHEMAS,
 * limited to rows where HAS_PRIVILEGES is 'TRUE'. Columns are read from SYS.TABLE_COLUMNS first
 * and, when that gives nothing, from function parameters.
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
	public class SapHanaDataReader : DataReaderBase
	{
		public SapHanaDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect) { }

		protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
		{
			using var connection = CreateConnection();
			// The false flag and null argument are passed unchanged to the shared table query, as
			// the SAP IQ and Vertica readers do.
			return SchemaQueries.GetTables(connection, schemasFilter, token, null, false);
		}

		protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
		{
			return ExecuteReader(
				"SELECT SCHEMA_NAME FROM SYS.SCHEMAS WHERE HAS_PRIVILEGES = 'TRUE' ORDER BY SCHEMA_NAME",
				token,
				reader => reader.GetString(0)
			);
		}

		protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
		{
			// The IF NOT EXISTS guard checks for a function of this name and schema with a
			// matching first parameter. When one exists, the table-column select does not run.
			// Single quotes in name and schema are doubled so each value stays inside its string
			// literal.
			var query = string.Format("IF NOT EXISTS(SELECT * FROM SYS.FUNCTION_PARAMETERS WHERE FUNCTION_NAME = '{0}' AND HAS_DEFAULT_VALUE='FALSE' AND IS_VOLATILE='FALSE' AND IS_CONST='FALSE' AND POSITION = 1 AND SCHEMA_NAME = '{1}' AND INCLUDE_IN_RETURN_TYPE = 'TRUE')"
				+ " SELECT COLUMN_NAME, DATA_TYPE_NAME, 'Unknown' AS COMMENTS FROM SYS.TABLE_COLUMNS WHERE TABLE_NAME = '{0}' AND SCHEMA_NAME = '{1}' ORDER BY POSITION;", table.Name?.Replace("'", "''"), table.Schema?.Replace("'", "''"));
			var list = SchemaQueries.GetColumns(this, query, 0, 1, 2, token);
			// An empty list means either the guard skipped the select or no table has this name,
			// so the function-parameter query is tried next.
			if (list.Count > 0)
				return list;

			// Parameters with POSITION > 0 that are part of the return type are read in order as
			// columns. Ordinals 0, 1 and 2 give name, type name and the constant 'Unknown'
			// comment.
			var query2 = string.Format("SELECT COLUMN_NAME, DATA_TYPE_NAME, 'Unknown' AS COMMENTS FROM SYS.FUNCTION_PARAMETERS WHERE FUNCTION_NAME = '{0}' AND HAS_DEFAULT_VALUE='FALSE' AND IS_VOLATILE='FALSE' AND IS_CONST='FALSE' AND POSITION>0 AND SCHEMA_NAME = '{1}' AND INCLUDE_IN_RETURN_TYPE = 'TRUE' ORDER BY POSITION;", table.Name?.Replace("'", "''"), table.Schema?.Replace("'", "''"));
			return SchemaQueries.GetColumns(this, query2, 0, 1, 2, token);
		}
	}
}
