using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Morph.CSContracts.Database
{
    /// <summary>
    /// Provides reusable insert query template.
    /// The template is created once for a scenario with fixed schema and is then applied repeatedly to multiple data rows.
    /// With <see cref="Table2Inserter"/> it provides a nice way to perform sql inserts into one table.
    /// 
    /// The part of insert query that does not change from row to row is stored as constant.
    /// Each data row is multiplied with the query template to generate an insert query.
    /// </summary>
    public class InsertCommandData
    {
        /// <summary>
        /// Gets the target table.
        /// </summary>
        public readonly DbTable TargetTable;

        /// <summary>
        /// Gets the column mappings.  
        /// </summary>
        public readonly DbColumnMapping[] ColumnMappings;

        /// <summary>
        /// Target table name as it must be written in the insert statement
        /// </summary>
        public readonly string QuotedTableName;
        /// <summary>
        /// A list of quoted column names separated with commas
        /// </summary>
        public readonly string QuotedColumnList;

        public readonly Dataset Dataset;
        public readonly SqlDialectBase SqlDialect;

        /// <summary>
        /// Provides reusable insert query template.
        /// The template is created once for a scenario with fixed schema and is then applied repeatedly to multiple data rows.
        /// 
        /// The part of insert query that does not change from row to row is stored as constant. 
        /// Each data row is multiplied with the query template to generate an insert query.
        /// <param name="dataset">The result producer datatable</param>
        /// <param name="dialect">The sql dialect on which the quotes and parameters are based</param>
        /// <param name="targetTable">The target table of the insert</param>
        /// <param name="columnMappings">The mapping of the columns used in the insert</param>
        /// </summary>
        public InsertCommandData(Dataset dataset, SqlDialectBase dialect, DbTable targetTable, DbColumnMapping[] columnMappings)
        {
            // Checked up front because the quoted table name and column list are built from these
            // arguments immediately below.
            if (dataset == null)
                throw new ArgumentNullException(nameof(dataset));
            if (dialect == null)
                throw new ArgumentNullException(nameof(dialect));
            if (targetTable == null)
                throw new ArgumentNullException(nameof(targetTable));
            if(columnMappings == null)
                throw new ArgumentNullException(nameof(columnMappings));

            this.Dataset = dataset;
            this.SqlDialect = dialect;

            this.TargetTable = targetTable;

            this.QuotedTableName = dialect.WrapDbTableName(this.TargetTable);
            this.ColumnMappings = columnMappings;
            // Column order follows ColumnMappings exactly, so each row's values must be emitted in
            // this same order. Each name is quoted with dialect.WrapName, and the quoted names are
            // joined with ", ".
            this.QuotedColumnList = string.Join(", ", this.ColumnMappings.Select(m => m.DbColumnName).Select(s => dialect.WrapName(s)));
        }

        /// <summary>
        /// Maps each field name to its position. Add throws on a duplicate field name, and lookups
        /// use the default case-sensitive string comparison.
        /// </summary>
        private static Dictionary<string, int> CreateFieldLookup(Dataset dt)
        {
            var result = new Dictionary<string, int>();
            for (int i = 0; i < dt.Fields.Length; i++)
            {
                result.Add(dt.Fields[i].Name, i);
            }
            return result;
        }

        /// <summary>
        /// Resolves each requested column name to its dataset field index. All unknown names are
        /// reported together in one exception before any index is looked up. Duplicate names in
        /// columnsEncountered make ToDictionary throw. The sequence is enumerated more than once,
        /// so a lazy query would be evaluated repeatedly.
        /// </summary>
        private static Dictionary<string, int> CreateColumnIndexLookup(Dataset dataset, IEnumerable<string> columnsEncountered)
        {
            var datasetColumnNameLookup = CreateFieldLookup(dataset);
            var unknownColumns = columnsEncountered.Except(datasetColumnNameLookup.Keys);
            if (unknownColumns.Any())
                throw new Exception($"Tried to access non-existent columns: {string.Join(", ", unknownColumns.Select(StringUtil.InBrackets))}");

            return columnsEncountered.ToDictionary(_ => _, _ => datasetColumnNameLookup[_]);
        }
    }
}
