/*
 * Reads Oracle metadata from dictionary views only, each run through the base class query helpers.
 * ALL_CATALOG supplies owners and tables, ALL_TAB_COLUMNS supplies columns, and ALL_COL_COMMENTS
 * supplies column comments. Owners act as schemas, and the schema filter is applied on the client.
 */
using Morph.CSContracts.Util;
using Morph.DataServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace Morph.CSContracts.DataConnectors.DataReaders
{
	public class OracleDataReader : DataReaderBase
    {
        public OracleDataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect)
            : base(connector, dialect)
        {
			
        }

        protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
        {
            var tables = new List<DbTable>();

			// Only TABLE and VIEW rows are kept; ALL_CATALOG also lists other object kinds such as
			// synonyms and sequences.
			var sql = "select owner, table_name from ALL_CATALOG where (table_type='TABLE' or table_type='VIEW')";
			this.ExecuteReader(sql, token, reader =>
            {				
				var table = new DbTable(reader.GetString(0), reader.GetString(1));
				// Filtering happens as rows arrive, so every visible object is still read from the
				// server even when the filter keeps few of them.
				if (schemasFilter.IsAllowed(table.Schema)) tables.Add(table);
			});
			
            return tables;
        }

        protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
        {
            var sql = "select distinct owner from ALL_CATALOG";
            return this.ExecuteReader(sql, token, x => x.GetString(0));
        }

        protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
        {
			var sql = @"select * from ALL_TAB_COLUMNS where TABLE_NAME = '{1}' and OWNER = '{0}'
order by COLUMN_ID";
			// {0} is the owner and {1} the table; ordering by COLUMN_ID keeps definition order.
			sql = string.Format(sql, table.Schema?.Replace("'", "''"), table.Name?.Replace("'", "''"));
			return this.ReadColumns(sql, 0, 1, null, token);
        }

        public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
        {
            var sql = @"select * from ALL_COL_COMMENTS where TABLE_NAME = '{1}' and OWNER = '{0}'
order by COLUMN_NAME";
            // Sorted by column name rather than position, so comments come back alphabetically,
            // not in table order.
            sql = string.Format(sql, table.Schema?.Replace("'", "''"), table.Name?.Replace("'", "''"));
            return this.ReadColumnComments(sql, 0, 1, token);
        }
    }
}
