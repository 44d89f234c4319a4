/*
 * Reads Hive metadata the same way as the generic reader. The connection's metadata helper lists
 * tables, views, columns and column comments, and INFORMATION_SCHEMA.TABLES gives the distinct
 * schema names. Each call opens and disposes its own connection.
 */
namespace Morph.CSContracts.DataConnectors.DataReaders
{
    using Morph.DataServices;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Runtime.CompilerServices;
    using System.Threading;

    public class HiveDataReader : DataReaderBase
    {
        public HiveDataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect)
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
            var sql = "select distinct TABLE_SCHEMA from INFORMATION_SCHEMA.TABLES";
            return this.ExecuteReader(sql, token, x => x.GetString(0));
        }

        protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
        {
            using (var conn = this.CreateConnection())
            {
                var empty = string.Empty;
                // The first argument is an empty string, where the generic reader passes null;
                // schema and table follow in that order.
                var args = new[] { empty, table.Schema, table.Name };
                return conn.GetColumns(this.SqlDialect, args, 3, 5, 6, token);
            }
        }

        public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
        {
            using (var conn = this.CreateConnection())
            {
                var empty = string.Empty;
                var args = new[] { empty, table.Schema, table.Name };
                // Uses the same argument array as the column lookup, so comments and columns refer
                // to the same table.
                return conn.GetColumnComments(args, 3, 11, token);
            }
        }
    }
}
