using System.Data;

namespace Morph.CSContracts.Database.SqlDialects
{
    /// <summary>
    /// Optional capability: a dialect that can insert only the source rows whose key is absent, using a
    /// single JSON parameter.
    /// </summary>
    /// <remarks>
    /// Consumers check that the dialect supports the interface before relying on it and otherwise fall
    /// back to the existing path.
    /// </remarks>
    public interface IInsertIfAbsentFromJsonDialect
    {
        /// <summary>
        /// Returns a query that detects whether the dialect can read JSON values from a JSON parameter.
        /// A failure here means the dialect cannot use the JSON based path.
        /// </summary>
        string GenerateInsertIfAbsentFromJsonAvailabilityQuery();

        /// <summary>
        /// Returns the SQL command text that inserts, from a single JSON array parameter, only the rows
        /// whose key does not already exist in the target table.
        /// </summary>
        /// <param name="tableName">The target table. It must already exist.</param>
        /// <param name="columnNames">All source columns, index aligned with the JSON elements.</param>
        /// <param name="columnTypes">The column DbTypes, index aligned with the JSON elements.</param>
        /// <param name="keyColumn">The key column.</param>
        /// <param name="useOdbcPlaceholder">True to use the ODBC placeholder for the JSON parameter.</param>
        string GenerateInsertIfAbsentFromJsonCommand(string tableName, string[] columnNames, DbType[] columnTypes, string keyColumn, bool useOdbcPlaceholder);

        /// <summary>
        /// Converts a block of source rows into the single JSON string argument expected by the generated
        /// insert command. Each row is an index aligned value array.
        /// </summary>
        string WriteInsertIfAbsentFromJsonRows(IEnumerable<object[]> rows, DbType[] columnTypes);
    }
}
