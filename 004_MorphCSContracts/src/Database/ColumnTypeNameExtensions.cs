using Morph.CSContracts.Actions;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Database.SqlDialects;
using Morph.DataServices;

namespace Morph.CSContracts.Database
{
    /// <summary>
    /// The SQL type name a table column is created with, as the table definitions ask for it: the data types map
    /// first (where it names a type for the column's kind), else the dialect's default type.
    /// </summary>
    public static class ColumnTypeNameExtensions
    {
        public static string GetTypeName(this ExportColumn column, SqlDialectBase dialect, DataTypesMapItem dataTypes)
        {
            return column.Type.GetSqlTypeName(dialect, dataTypes);
        }

        public static string GetSqlTypeName(this ColumnType columnType, ISqlDialect dialect, DataTypesMapItem dataTypes)
        {
            return dialect.GetTableColumnType(columnType, dataTypes);
        }

        /// <summary>
        /// The column's own SQL type expression (its data type with its properties, or its custom definition).
        /// </summary>
        public static string GetSqlTypeName(this AdvancedColumn column, ISqlDialect dialect)
        {
            return column.GetSqlExpression(dialect);
        }
    }
}
