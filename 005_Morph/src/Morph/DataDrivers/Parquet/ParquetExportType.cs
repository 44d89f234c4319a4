namespace Morph.DataDrivers.Parquet;

/// <summary>
/// The physical and logical type a column is written with to an Apache Parquet file
/// (ParquetExportColumn maps each to its CLR column type and logical type). Unknown means that no
/// type could be chosen for the column yet.
/// </summary>
public enum ParquetExportType
{
    Unknown,
    Bool,
    Int8,
    UInt8,
    Int16,
    UInt16,
    Int32,
    UInt32,
    Int64,
    UInt64,
    Decimal,
    Float,
    Double,
    Int96Timestamp,
    Date,
    TimestampMillis,
    TimestampMicros,
    TimestampNanos,
    TimeMillis,
    TimeMicros,
    TimeNanos,
    Guid,
    String,
    StringIgnoreErrors
}
