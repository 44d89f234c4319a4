/*
 * Pairs a field, by name and index, with the database column it maps to.
 */
using Serilog;

namespace Morph.CSContracts.Database;
public struct DbColumnMapping
{
    public string FieldName;
    public int FieldIndex;
    public DbColumn DbColumn;
    public string DbColumnName;
    public DbColumnType DbColumnType;

    public DbColumnMapping(string fieldName, int fieldIndex, DbColumn dbColumn)
    {
        FieldName = fieldName;
        FieldIndex = fieldIndex;
        this.DbColumn = dbColumn;
        // The column's name and type are read from dbColumn here, so dbColumn must not be null.
        DbColumnName = dbColumn.Name;
        this.DbColumnType = dbColumn.DataType;
    }
}
