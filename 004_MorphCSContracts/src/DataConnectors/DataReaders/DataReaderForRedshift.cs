/*
 * Reads metadata for PostgreSQL, Redshift and Vertica. The PostgreSQL reader queries
 * information_schema for schemas, columns and comments. It limits the column and comment queries
 * to one database by comparing table_catalog with a dialect literal of DatabaseNameUnsafe. The
 * Redshift reader derives from it: it lists tables from pg_tables first and uses the inherited
 * listing only when that yields nothing, and it lower-cases names before looking up columns. The
 * Vertica reader lists tables through the connection's metadata helper.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace Morph.CSContracts.DataConnectors.DataReaders
{
    public class PostgreSqlDataReader : DataReaderBase
    {
        public PostgreSqlDataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect)
            : base(connector, dialect)
        {        }

        protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
        {
            using (var conn = this.CreateConnection())
            {                
                // Unlike the generic readers, this passes an extra argument array led by
                // DatabaseNameUnsafe and false for the final flag.
                return conn.GetTablesAndViews(schemasFilter, token, new[] { DatabaseNameUnsafe, null }, false);
            }
        }

        protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
        {
            var sql = "select distinct table_schema from information_schema.tables";
            return this.ExecuteReader(sql, token, x => x.GetString(0));
        }

        protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
        {
            // Schema and table are compared as exact literals with quotes doubled, while the
            // database name goes through the dialect's TextLiteral.
            var sql = String.Format("select * from information_schema.columns where table_name = '{0}' and table_schema = '{1}' and table_catalog = {2};", table.Name?.Replace("'", "''"), table.Schema?.Replace("'", "''"), this.SqlDialect.TextLiteral(DatabaseNameUnsafe, true));
            return this.ReadColumns(sql, 0, 1, 2, token);
        }

        public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
        {
            // The pg_class join matches on relation name and on the schema's namespace.
            var sql = String.Format(@"select c.column_name, col_description(pgc.oid, c.ordinal_position) as description from information_schema.columns c 
left outer JOIN pg_catalog.pg_namespace pgn ON pgn.nspname = c.table_schema
left outer JOIN pg_catalog.pg_class pgc ON pgc.relname = c.table_name and pgc.relnamespace = pgn.oid
where c.table_name = '{0}' and c.table_schema = '{1}' and table_catalog = {2}", table.Name?.Replace("'", "''"), table.Schema?.Replace("'", "''"), this.SqlDialect.TextLiteral(DatabaseNameUnsafe, true));
            // Result position 0 is the column name and 1 the description. The outer joins keep
            // columns whose table has no pg_class match; those rows get a null description.
            return this.ReadColumnComments(sql, 0, 1, token);
        }
    }
	
	public class RedshiftDataReader : PostgreSqlDataReader
    {
        public RedshiftDataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect)
            : base(connector, dialect)
        {}

        /// <summary>
        /// Rows are filtered on the client by the schema filter. Because pg_tables lists tables
        /// only, views show up only when the fallback below runs.
        /// </summary>
        protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
        {
            var list = new List<DbTable>();
            this.ExecuteReader("select distinct schemaname, tablename from pg_tables", token, reader =>
            {
                var cat = reader.GetStringSafe(0);
                var name = reader.GetStringSafe(1);
                var table = new DbTable(cat, name);
                if (schemasFilter.IsAllowed(table.Schema)) list.Add(table);                
            });

            // Any empty result triggers the inherited information_schema listing, which opens its
            // own connection. That covers both a catalog with no rows and one whose rows were all
            // filtered out.
            if (list.Count == 0) list = base._GetTablesAndViews(schemasFilter, token);
            return list;
        }

        protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
        {
            var sql = "select distinct table_schema from information_schema.tables";
            return this.ExecuteReader(sql, token, x => x.GetString(0));
        }

        protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
        {
            // Example: schema Sales and table Orders are looked up as sales and orders, because
            // the inherited query compares both literally.
            var table_ = new DbTable(table.Schema.ToLower(), table.Name.ToLower());
            return base._GetColumns(table_, token);
        }
    }
	
	
	public class VerticaDataReader : DataReaderBase
    {
        public VerticaDataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect)
            : base(connector, dialect)
        {        }

        protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
        {
            using (var conn = this.CreateConnection())
            {
                return conn.GetTablesAndViews(schemasFilter, token);
            }
        }

        protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
        {
            var sql = "";
            return this.ExecuteReader(sql, token, x => x.GetString(0));
        }

        protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
        {
            var sql = String.Format("", table.Name, table.Schema);
            return this.ReadColumns(sql, 0, 1, 2, token);
        }
    }
}
