/*
 * Holds the schema filter that metadata readers apply to schema names. It also holds a generic
 * reader that gets tables, schemas, columns and column comments through the connection's metadata
 * helpers and INFORMATION_SCHEMA.TABLES, plus a variant of that reader that refuses truncation.
 * SchemasFilter is a small value type built in one of three ways: from a connector's settings, as
 * an inactive filter, or as a whitelist of one schema. It is then passed into _GetTablesAndViews.
 * Each metadata method of the generic reader opens its own connection in a using block, so no
 * connection stays open between calls. The generic reader truncates a table by deleting every row.
 */
using Morph.CSContracts.Util;
using Morph.DataServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using static Morph.DataServices.DSExtensions;

namespace Morph.CSContracts.DataConnectors.DataReaders
{
	/// <summary>
	/// Keeps all metadata behaviour of the generic reader; only truncation differs.
	/// </summary>
	public class OtherSqlDataReader : GenericSqlDataReader
    {
		public OtherSqlDataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect) : base(connector, dialect)
		{}
		
		/// <summary>
		/// Callers get NotSupportedException instead of the delete-all behaviour the generic reader
		/// uses.
		/// </summary>
		public override void TruncateTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
		{			
			throw new NotSupportedException("OtherSqlDataReader does not support truncating tables");
		}

	}

    /// <summary>
    /// As a struct, a default instance has IsActive false and a null List. IsAllowed works on it,
    /// but setting IsActive without assigning List makes the lookup throw.
    /// </summary>
    public struct SchemasFilter
    {
        public bool IsActive;
        public FilterSchemasMode Mode;
        public HashSet<string> List;

        public static SchemasFilter FromConnector(DbDataConnectorBase connector)
        {
            // Matching ignores case, so a connector entry of dbo also matches DBO. The other two
            // factories use the default case-sensitive comparer.
            return new SchemasFilter { IsActive = connector.FilterSchemas, Mode = connector.FilterSchemasMode, List = new HashSet<string>(connector.Schemas, StringComparer.InvariantCultureIgnoreCase) };
        }

        public static SchemasFilter CreateEmpty()
        {
            // Inactive, so every schema passes whatever Mode says; the empty set only keeps List
            // non-null.
            return new SchemasFilter { IsActive = false, Mode = FilterSchemasMode.Blacklist, List = new HashSet<string>() };
        }

        public static SchemasFilter WhiteListWithASingleSchema(string schemaName)
        {
            return new SchemasFilter { IsActive = true, Mode = FilterSchemasMode.Whitelist, List = new HashSet<string> { schemaName} };
        }

        /// <summary>
        /// Example: with Mode Whitelist and List {sales}, sales gives true and hr gives false. With
        /// Blacklist both answers flip. An inactive filter gives true for every name.
        /// </summary>
        public bool IsAllowed(string schemaName)
        {
            if (!IsActive) return true;
            var present = List.Contains(schemaName);
            return Mode == FilterSchemasMode.Blacklist ? !present : present;
        }

        public IEnumerable<string> ApplyTo(IEnumerable<string> schemaNames)
        {
            // Evaluation is deferred: the filter runs as the result is enumerated, so changes made
            // to List before then still count.
            return schemaNames.Where(IsAllowed);
        }
    }

    public class GenericSqlDataReader : DataReaderBase
	{
        public GenericSqlDataReader(DbDataConnectorBase connector, SqlDialects.SqlDialectBase dialect)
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
            // Distinct because the view has one row per table, not per schema.
            return this.ExecuteReader(sql, token, x => x.GetString(0));
        }

        protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
        {
            using (var conn = this.CreateConnection())
            {
                // Schema and table fill the second and third places of the argument array; the
                // first place is left null.
                var args = new[] { null, table.Schema, table.Name };
                return conn.GetColumns(this.SqlDialect, args, 3, 5, 6, token);
            }
        }

        public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
        {
            using (var conn = this.CreateConnection())
            {
                var args = new[] { null, table.Schema, table.Name };
                return conn.GetColumnComments(args, 3, 11, token);
            }
        }

        public override void TruncateTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
        {
            // Runs with CancellationToken.None, so once started the delete can't be cancelled; the
            // timeout is the only limit.
            this.DeleteAllFromTable(table, noTableAction, timeout, CancellationToken.None);
        }
	}
}
