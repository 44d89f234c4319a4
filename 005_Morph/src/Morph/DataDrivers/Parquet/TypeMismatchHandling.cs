namespace Morph.DataDrivers.Parquet;

/// <summary>
/// What the Parquet export does with a value that does not fit its column's type: fail the export,
/// write null where the column is optional, or write the value converted (to text).
/// </summary>
public enum TypeMismatchHandling
{
    Fail,
    WriteNullForOptionalFields,
    CoerceToString,
    CoerceFailingValues
}
