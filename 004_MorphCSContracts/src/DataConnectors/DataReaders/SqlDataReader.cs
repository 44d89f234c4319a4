/*
 * Reads SQL Server metadata. Tables come from the connection helper, schema names from
 * INFORMATION_SCHEMA.TABLES, and column comments from the MS_Description extended property.
 * Columns come from INFORMATION_SCHEMA.COLUMNS of the configured database, with a second attempt
 * through the connection's column listing when that query finds nothing.
 */
namespace Morph.CSContracts.DataConnectors.DataReaders
{
    using Morph.CSContracts.Util;
    using Morph.DataServices;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Threading;

    public class SqlDataReader : DataReaderBase
    {
        public SqlDataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect)
            : base(connector, dialect)
        {}

        protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
        {
            using (var conn = this.CreateConnection())
            {                
                // The final flag is true only when CreateConnection returned a
                // System.Data.SqlClient SqlConnection.
                return conn.GetTablesAndViews(schemasFilter, token, null, conn is SqlConnection);
            }
        }

        protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
        {
            var sql = "select distinct TABLE_SCHEMA from INFORMATION_SCHEMA.TABLES";
            return this.ExecuteReader(sql, token, x => x.GetString(0));
        }

        protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
        {
            // Example: database Sales gives the dialect-wrapped Sales followed by a dot as the
            // prefix. An empty name leaves the view unqualified, so the connection's current
            // database is read.
            var fullTableName = !String.IsNullOrEmpty(this.DatabaseNameUnsafe) ? (this.SqlDialect.WrapName(this.DatabaseNameUnsafe) + ".") : "";
            var sql = string.Format("select *, '' as column_comment from {0}INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = '{1}' and TABLE_SCHEMA = '{2}'", fullTableName, table.Name?.Replace("'", "''"), table.Schema?.Replace("'", "''"));
            var cols = this.ExecuteReader(sql, token, reader => DbColumn.FromDataReader(reader, this.SqlDialect, 0, 1, null));
            if(cols.Count == 0)
            {
                using (var conn = this.CreateConnection())
                {
                    // An empty database name becomes null for the second attempt.
                    var args = new[] { String.IsNullOrEmpty(this.DatabaseNameUnsafe) ? null : this.DatabaseNameUnsafe, table.Schema, table.Name };
                    cols = conn.GetColumns(args, dataTable =>
                    {
                        var nameIndex = dataTable.Columns.IndexOf("");
                        if (nameIndex < 0) nameIndex = dataTable.Columns.IndexOf("");
                        var typeIndex = dataTable.Columns.IndexOf("");
                        if (typeIndex < 0) typeIndex = dataTable.Columns.IndexOf("");
                        return row => DbColumn.FromDataRow(row, this.SqlDialect, nameIndex, typeIndex);
                    }, token);
                    return cols;
                }
            }
            else
            {
                return cols;
            }
        }

        public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
        {
            // The left join keeps columns that have no description, and they come back with a null
            // comment. Only the MS_Description property is read, cast to varchar(4096).
            var sql = String.Format("select COLUMN_NAME, CAST(ep.value AS varchar(4096)) as Comment FROM sys.columns col LEFT JOIN sys.extended_properties AS ep ON ep.major_id = col.object_id AND ep.minor_id = col.column_id AND ep.name = 'MS_Description' WHERE OBJECT_NAME(col.object_id) = '{0}' and object_schema_name(col.object_id)='{1}'", table.Name?.Replace("'", "''"), table.Schema?.Replace("'", "''"));
            return this.ReadColumnComments(sql, 0, 1, token);            
        }
    }
}
