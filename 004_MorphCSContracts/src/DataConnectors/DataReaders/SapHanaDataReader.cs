/*
 * Reads SAP HANA metadata. Tables come through the connection helper and schema names from
 * SCHEMAS. Columns come from table_columns, with view_columns as a fallback.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace Morph.CSContracts.DataConnectors.DataReaders
{
	public class SapHanaDataReader : DataReaderBase
    {
        public SapHanaDataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect)
            : base(connector, dialect)
        {}

        protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
        {
            using (var conn = this.CreateConnection())
            {                
                return conn.GetTablesAndViews(schemasFilter, token);
            }
        }

        protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
        {
            var sql = "select distinct SCHEMA_NAME from SCHEMAS";
            return this.ExecuteReader(sql, token, x => x.GetString(0));
        }
		
		protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
        {
            var sql = String.Format("select * from table_columns where TABLE_NAME='{0}' and SCHEMA_NAME='{1}'", table.Name?.Replace("'", "''"), table.Schema?.Replace("'", "''"));
            var cols = this.ReadColumns(sql, 0, 1, 2, token);
			// An empty table query means the name is a view or does not exist, so the same lookup
			// is tried on view_columns; an unknown name gives an empty list from both.
			if (cols.Count > 0) return cols;
			sql = String.Format("select * from view_columns where VIEW_NAME='{0}' and SCHEMA_NAME='{1}'", table.Name?.Replace("'", "''"), table.Schema?.Replace("'", "''"));
			return this.ReadColumns(sql, 0, 1, 2, token);
        }
    }
}
