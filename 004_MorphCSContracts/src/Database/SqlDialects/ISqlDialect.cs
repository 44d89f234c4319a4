/*
 * Defines how a SQL dialect names itself, splits a table name into a DbTable, and maps type names
 * to Morph data types and column types.
 */
using Morph.DataServices;

namespace Morph.CSContracts.Database.SqlDialects
{
    public interface ISqlDialect
    {
        string GetDisplayName();

        DbTable ParseTableName(string tableName);

        /// <summary>
        /// Follows the Try pattern: returns false when the type name is not recognised.
        /// </summary>
        bool TryGetDataType(string dataTypeName, out Morph.CSContracts.AdvancedDataTypes.DataType dataType);

        DbColumnType GetColumnType(string columnType);

        DbColumnType GetColumnType(string dataType, string columnSize);

        string GetTableColumnType(ColumnType columnType, DataTypesMapItem dataTypes);
    }
}
