/*
 * Resolves a table's columns through an IMetadataReader and pairs dataset fields with database
 * columns, producing DbColumnMapping entries that hold each field's name, its position in the
 * dataset and the matched column. Matching goes either by the dataset's own field names compared
 * without case, or by an explicit name-pair list compared exactly. Both routes check that every
 * requested column exists in GetRequiredDbColumns, then attach field positions in
 * CreateColumnMappingsInternal. ValidateDbColumnTypesForMatching is a separate check a caller can
 * run on the resulting mappings.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.DataReaders;
using Morph.FSContracts;

namespace Morph.DataDrivers.Database.Helpers;

public static class ColumnMapper
{
    /// <summary>
    /// With no schema given, all tables and views are searched by name, first exactly and then
    /// ignoring case, and exactly one hit is required.
    /// </summary>
    public static async Task<List<DbColumn>> GetColumnsByUnqualifiedTableNameAsync(IMetadataReader reader,
        DbTable table, CancellationToken token)
    {
        if (!string.IsNullOrWhiteSpace(table.Schema))
            return await reader.GetColumnsAsync(table, token);

        var allTables = await reader.GetAllTablesAndViewsAsync(token);

        var matchingTables = allTables
            .Where(a => a.Name == table.Name);

        var x = matchingTables.Count();

        // if we couldn't find a table --
        // try to match name caseinsensitive
        if (x == 0)
        {
            matchingTables = allTables
                .Where(a => StringUtil.AreStringsEqualCaseInsensitive(a.Name, table.Name));

            x = matchingTables.Count();
        }

        // Zero hits and several hits both throw, so the First call below always has exactly one
        // table to read.
        switch (x)
        {
            case 0:
                throw new Exception($"Database table {table} not found");
            case > 1:
                throw new Exception(
                    $"Database table {table} ambiguous, multiple instances in each schema: {string.Join(", ", matchingTables.Select(a => a.Schema))}");
        }

        // create a new table reference with the schema that worked
        var resolvedTable = new DbTable(matchingTables.First().Schema, table.Name);

        // The resolved table takes the found schema but keeps the requested name: "orders" found
        // only as dbo.Orders becomes dbo.orders.
        return await reader.GetColumnsAsync(resolvedTable, token);
    }

    /// <summary>
    /// The dataset's field names are used as the expected database column names.
    /// </summary>
    public static DbColumnMapping[] MatchColumns(Dataset dataset,
        IEnumerable<DbColumn> dbColumns,
        bool ignoreDbColumnsCase) =>
            CreateColumnMappingsInternal(dataset, GetRequiredDbColumns(dbColumns, dataset.FieldNames, ignoreDbColumnsCase));

    public static DbColumnMapping[] MatchColumnsWithAutomaticMapping(Dataset dataset,
        IEnumerable<DbColumn> dbTableColumns) =>
            MatchColumns(dataset, dbTableColumns, true);

    /// <summary>
    /// Name1 of each pair must be a dataset field and Name2 a database column; Name2 is matched
    /// case-sensitively.
    /// </summary>
    public static DbColumnMapping[] MatchColumnsWithExplicitMapping(Dataset dataset, IEnumerable<DbColumn> dbColumns,
        NamePairCollection matchingColumns)
    {
        var originalFieldNames = matchingColumns.Select(a => a.Name1);
        var dbTableColumns = matchingColumns.Select(a => a.Name2);

        var errors = new ErrorCollection();
        var isValid = ValidationUtil.ValidateColumnsExistence(errors, dataset, originalFieldNames, null);
        if (!isValid) throw new Exception(errors.ConcatMessages("When checking mappings: "));

        var actualDbColumns = GetRequiredDbColumns(dbColumns, dbTableColumns, false);

        // The result is keyed by dataset field name, so a field listed in two pairs makes
        // ToDictionary throw.
        var allColumns = matchingColumns.ToDictionary(a => a.Name1, a => actualDbColumns[a.Name2]);

        return CreateColumnMappingsInternal(dataset, allColumns);
    }

    private static DbColumnMapping[] CreateColumnMappingsInternal(Dataset dataset,
        Dictionary<string, DbColumn> datasetColumnToDbColumnMap)
    {
        // The ordinal map lets each mapping record where its field sits in the dataset.
        var originalFieldNameOrdinals = CreateFieldNameOrdinalMap(dataset);

        return datasetColumnToDbColumnMap
            .Select(e => new DbColumnMapping(e.Key, originalFieldNameOrdinals[e.Key], e.Value))
            .ToArray();
    }

    /// <summary>
    /// For fields A, B, C this gives A→0, B→1, C→2; a repeated field name makes Add throw.
    /// </summary>
    private static Dictionary<string, int> CreateFieldNameOrdinalMap(Dataset dataset)
    {
        var allFields = dataset.Fields;
        var originalFieldNameOrdinals = new Dictionary<string, int>(allFields.Length);
        for (var i = 0; i < allFields.Length; i++)
            originalFieldNameOrdinals.Add(allFields[i].Name, i);

        return originalFieldNameOrdinals;
    }

    /// <summary>
    /// Validates DbColumn data types for matching.
    /// </summary>
    public static void ValidateDbColumnTypesForMatching(DbColumnMapping[] columns)
    {
        // The other version's kinds, named beside the built ones they read as.
        var validDataTypes = new HashSet<DbColumnType>()
        {
            DbColumnType.Number, // Integer
            DbColumnType.Number, // Decimal
            DbColumnType.Number, // Float
            DbColumnType.Number,
            DbColumnType.Text // String
        };

        // Only columns whose DataType is Number or Text pass; the first other type throws with the
        // column's name and native type.
        for (var index = 0; index < columns.Length; index++)
        {
            _ = columns[index];
            var column = columns[index].DbColumn;
            if (!validDataTypes.Contains(column.DataType))
                throw new Exception(
                    $"Database column {ContractsUtil.ColumnName(column.Name)} (of type {column.DataType} and native type {column.NativeType}) cannot be used for matching");
        }
    }

    /// <summary>
    /// The result is keyed by each expected name as spelled by the caller, pointing to its table
    /// column.
    /// </summary>
    public static Dictionary<string, DbColumn> GetRequiredDbColumns(IEnumerable<DbColumn> dbTableColumns,
        IEnumerable<string> expectedDbColumns, bool ignoreCase)
    {
        // Uniqueness is checked up front only in case-insensitive mode, where names like "Id" and
        // "ID" would otherwise collide as dictionary keys.
        if (ignoreCase)
        {
            if (!StringUtil.IsUnique(expectedDbColumns, true))
                throw new Exception("Target columns must be different (case insensitive)");

            if (!StringUtil.IsUnique(dbTableColumns.Select(a => a.Name), true))
                throw new Exception("Database columns must be different (case insensitive)");
        }

        IEqualityComparer<string> comparer = ignoreCase ? StringComparer.InvariantCultureIgnoreCase : EqualityComparer<string>.Default;

        var existingDbColumns = dbTableColumns.ToDictionary(a => a.Name, a => a, comparer);

        // With ignoreCase, a request for "id" counts as found when the table has "ID".
        var missingColumns = expectedDbColumns
            .Except(existingDbColumns.Keys, comparer);

        if (missingColumns.Any())
            throw new Exception(MessagesUtil.ItemNames([.. missingColumns], "Database column", "Database columns",
                    StringUtil.InQuotes) +
                " requested but not found in destination table");

        // This lookup uses the same comparer, so the "id" request maps to column "ID" while its
        // key stays "id".
        return expectedDbColumns.ToDictionary(a => a, a => existingDbColumns[a]);
    }
}
