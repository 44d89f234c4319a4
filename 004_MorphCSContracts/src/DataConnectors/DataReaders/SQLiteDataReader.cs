using Morph.CSContracts.Util;
using Morph.DataServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace Morph.CSContracts.DataConnectors.DataReaders
{
	public class SQLiteDataReader : DataReaderBase
    {
        public SQLiteDataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect)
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
            // Leaves out the temp database, so only main and attached databases appear as schemas.
            var sql = "select distinct name from pragma_database_list where name != 'temp'";
            return this.ExecuteReader(sql, token, x => x.GetString(0));
        }

        protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
        {
            var schemaSafe = !String.IsNullOrEmpty(table.Schema) ? table.Schema + "." : String.Empty;
            var sql = string.Format("pragma {0}table_info(\"{1}\")", schemaSafe, table.Name?.Replace("\"", "\"\""));
            return this.ReadColumns(sql, 1, 2, null, token);
        }
		
		public override void TruncateTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
		{
            this.DeleteAllFromTable(table, noTableAction, timeout, CancellationToken.None);
            // VACUUM after the delete gives the freed space back to the file. Neither step can be
            // cancelled.
            this.RunCommand(this.SqlDialect.GenerateVacuumCommand(null), timeout, false, CancellationToken.None);
		}
    }
}
