namespace Morph.DataDrivers.Database;

/// <summary>
/// The message texts of the database drivers' bulk export, looked up by name.
/// </summary>
internal static class RS
{
    public static string NumberOfDatasetColumnsMustBeEqualToColumnMappings_Error => "The number of dataset columns must be equal to the number of column mappings.";
    public static string BulkDataCopyTimeout_Error => "The bulk data copy did not finish in the time allowed.";
}
