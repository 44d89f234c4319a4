/*
 * Reads MySQL metadata. Tables come from the connection's metadata helper; schema names and
 * columns come from INFORMATION_SCHEMA.COLUMNS.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace Morph.CSContracts.DataConnectors.DataReaders
{
	public class MySqlDataReader : DataReaderBase
    {
        public MySqlDataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect)
            : base(connector, dialect)
        {
			
        }

        protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
        {
            using (var conn = this.CreateConnection())
            {                
                var list = conn.GetTablesAndViews(schemasFilter, token, new[] { "BASE TABLE" }, false);
				// If asking only for BASE TABLE entries returns nothing, the call is repeated with
				// no type list, so other entries are listed instead of an empty result.
				if(list.Count == 0) list = conn.GetTablesAndViews(schemasFilter, token, null, false);
				return list;
            }
        }

        protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
        {
			// Reading COLUMNS means a schema appears only if something in it has columns.
			var sql = "select distinct table_schema from INFORMATION_SCHEMA.COLUMNS";
            return this.ExecuteReader(sql, token, x => x.GetString(0));
        }

        protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
        {
            // Placeholder {0} is the schema and {1} the table, matching the argument order after
            // the format string.
            var sql = String.Format("select * from INFORMATION_SCHEMA.COLUMNS where TABLE_CATALOG='' and TABLE_NAME='{1}' and TABLE_SCHEMA='{0}'", table.Schema?.Replace("'", "''"), table.Name?.Replace("'", "''"));
            return this.ReadColumns(sql, 0, 2, null, token);
        }
    }
}
