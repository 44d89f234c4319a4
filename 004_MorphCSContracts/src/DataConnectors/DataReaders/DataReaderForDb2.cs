/*
 * Reads Db2 metadata. Tables and views come from the connection's metadata helper, filtered by
 * schema, while schema names and columns come from queries on the syscat catalog views. The IBM i
 * reader inherits all of this unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace Morph.CSContracts.DataConnectors.DataReaders
{
	public class Db2DataReader : DataReaderBase
    {
        public Db2DataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect)
            : base(connector, dialect)
        {
        }

        protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
        {
            using (var conn = this.CreateConnection())
            {                
                return conn.GetTablesAndViews(schemasFilter, token);
            }
        }

        protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
        {
            var sql = "select distinct TABSCHEMA from syscat.tables";
            return this.ExecuteReader(sql, token, x => x.GetString(0));
        }

        protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
        {
            // Doubling single quotes keeps a name such as A'B inside the literal as A''B. Ordering
            // by COLNO returns columns in definition order.
            var sql = String.Format("select * from syscat.columns where TABNAME='{0}' and TABSCHEMA='{1}' order by COLNO", table.Name?.Replace("'", "''"), table.Schema?.Replace("'", "''"));
            return this.ReadColumns(sql, 0, 1, 2, token);
        }
    }
	
	public class Db2ForIDataReader : Db2DataReader
    {
        public Db2ForIDataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect)
            : base(connector, dialect)
        {        }
    }
}
