namespace Morph.DataDrivers.Parquet;

using System;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;

using parquetsharp = ParquetSharp;

/// <summary>
/// A data class that stores information about a column to be saved to Parquet.
/// </summary>
public class ParquetExportColumn
{
  /// <summary>
  /// Returns the C# element type that should be used to represent this export column.
  /// </summary>
  public Type ElementType
  {
    get
    {
      // Optional columns map to nullable value types so the column writer can store nulls;
      // required columns use the plain type and cannot hold null.
      switch(ExportType)
      {
        case ParquetExportType.Bool: return IsOptional ? typeof(bool?) : typeof(bool) ;
        case ParquetExportType.Int8: return IsOptional ? typeof(sbyte?) : typeof(sbyte) ;
        case ParquetExportType.UInt8: return IsOptional ? typeof(byte?) : typeof(byte) ;
        case ParquetExportType.Int16: return IsOptional ? typeof(short?) : typeof(short) ;
        case ParquetExportType.UInt16: return IsOptional ? typeof(ushort?) : typeof(ushort) ;
        case ParquetExportType.Int32: return IsOptional ? typeof(int?) : typeof(int) ;
        case ParquetExportType.UInt32: return IsOptional ? typeof(uint?) : typeof(uint) ;
        case ParquetExportType.Int64: return IsOptional ? typeof(long?) : typeof(long) ;
        case ParquetExportType.UInt64: return IsOptional ? typeof(ulong?) : typeof(ulong) ;
        case ParquetExportType.Decimal: return IsOptional ? typeof(decimal?) : typeof(decimal) ;
        case ParquetExportType.Float: return IsOptional ? typeof(float?) : typeof(float) ;
        case ParquetExportType.Double: return IsOptional ? typeof(double?) : typeof(double) ;
        // Int96 timestamps are still mapped to a type, but the driver adds a warning whenever a
        // column uses this export type.
        case ParquetExportType.Int96Timestamp: return IsOptional ? typeof(parquetsharp.Int96?) : typeof(ParquetSharp.Int96) ;
        case ParquetExportType.Date: return IsOptional ? typeof(ParquetSharp.Date?) : typeof(ParquetSharp.Date) ;
        case ParquetExportType.TimestampMillis:
        case ParquetExportType.TimestampMicros:
          return IsOptional ? typeof(DateTime?) : typeof(DateTime) ;
        case ParquetExportType.TimestampNanos: return IsOptional ? typeof(ParquetSharp.DateTimeNanos?) : typeof(ParquetSharp.DateTimeNanos) ;
        case ParquetExportType.TimeMillis:
        case ParquetExportType.TimeMicros:
          return IsOptional ? typeof(TimeSpan?) : typeof(TimeSpan) ;
        case ParquetExportType.TimeNanos: return IsOptional ? typeof(ParquetSharp.TimeSpanNanos?) : typeof(ParquetSharp.TimeSpanNanos) ;
        case ParquetExportType.Guid: return IsOptional ? typeof(Guid?) : typeof(Guid) ;
        // Strings are reference types and already hold null, so optional and required string
        // columns share one element type.
        case ParquetExportType.String: return typeof(string) ;
        case ParquetExportType.StringIgnoreErrors: return typeof(string) ;

        // Unknown and any unlisted export type yield null here; the driver rejects Unknown before
        // columns are declared.
        default: return null;
      }
    }
  }

  /// <summary>
  /// True if this column is used as <i>time</i> column, false otherwise.
  /// </summary>
  public bool IsTime =>this.ExportType==ParquetExportType.TimeMicros
                       ||this.ExportType==ParquetExportType.TimeMillis
                       ||this.ExportType==ParquetExportType.TimeNanos
                       ;

  /// <summary>
  /// True if this column is used as <i>timestamp</i> column, false otherwise.
  /// </summary>
  public bool IsTimestamp=>this.ExportType==ParquetExportType.TimestampMillis
                               ||this.ExportType==ParquetExportType.TimestampMicros
                               ||this.ExportType==ParquetExportType.TimestampNanos
                               ;

  /// <summary>
  /// True if this export column was created during export column detection
  /// and some column value(s) have detected failures other than null values.
  /// </summary>
  public bool IsMixed => isMixed;

  bool isMixed;

  /// <summary>
  /// Creates a logical type object that enables exporting the given column of the
  /// given type.
  /// </summary>
  public static ParquetSharp.LogicalType? CreateOverrideLogicalType(ParquetExportColumn col)
  {
    switch(col.ExportType)
    {
      case ParquetExportType.Guid: return ParquetSharp.LogicalType.Uuid();
      case ParquetExportType.TimestampMillis:
        // Millisecond and microsecond timestamps pass true as the third argument, unlike
        // nanoseconds, which keep the library default.
        return ParquetSharp.LogicalType.Timestamp(col.IsAdjustedToUTC,ParquetSharp.TimeUnit.Millis, true);
      case ParquetExportType.TimestampMicros:
        return ParquetSharp.LogicalType.Timestamp(col.IsAdjustedToUTC,ParquetSharp.TimeUnit.Micros, true);
      case ParquetExportType.TimestampNanos:
        return ParquetSharp.LogicalType.Timestamp(col.IsAdjustedToUTC,ParquetSharp.TimeUnit.Nanos);
      case ParquetExportType.TimeMicros:
        return ParquetSharp.LogicalType.Time(col.IsAdjustedToUTC,ParquetSharp.TimeUnit.Micros);
      case ParquetExportType.TimeMillis:
        return ParquetSharp.LogicalType.Time(col.IsAdjustedToUTC,ParquetSharp.TimeUnit.Millis);
      case ParquetExportType.TimeNanos:
        return ParquetSharp.LogicalType.Time(col.IsAdjustedToUTC,ParquetSharp.TimeUnit.Nanos);
      case ParquetExportType.Decimal:
        // Decimal columns are always declared with precision 29 and scale 10, whatever the source
        // values are; for example 12.5 is stored as 125000000000 with scale 10.
        return ParquetSharp.LogicalType.Decimal(29, 10);
      // A null result means the column is declared from its element type alone, with no logical
      // type override.
      default: return null;
    }
  }

  string name = string.Empty;
  /// <summary>
  /// Name of the column.
  /// </summary>
  public string Name
  {
    get => name;
    set => name = value;
  }

  /// <summary>
  /// Columns default to optional, so nulls can be written unless a caller marks the column
  /// required.
  /// </summary>
  bool isOptional = true;
  /// <summary>
  /// <c>True</c> if this is column is optional, <c>false</c> if this column is required.
  /// </summary>
  public bool IsOptional
  {
    get => isOptional;
    set => isOptional = value;
  }

  /// <summary>
  /// Result of creating the export column for Parquet with detection.
  /// </summary>
  /// <param name="field">Morph Field.</param>
  /// <param name="mismatchBehavior">Default type mismatch handling behavior.</param>
  /// <returns>The newly created export column.</returns>
  public static ParquetExportColumn CreateForFieldType(Field field, TypeMismatchHandling mismatchBehavior)
  {
    // Detection samples with the limit 80 and returns whether nulls occur, whether values are
    // mixed, and the best matching export type.
    var (optional,mixed,exportType) = ParquetUtils.DetectBasicExportType(field,80);
    return new ParquetExportColumn(field.Name,exportType,mismatchBehavior,optional,mixed);
  }

  /// <summary>
  /// Stores constructor argument and marks this object as a mixed type export column.
  /// </summary>
  /// <param name="mixed">True when created by type detection with some column values not
  /// matching the declared export type/</param>
  void MarkAsMixedIfNecessary(bool mixed)
  {
    // The mixed flag is fixed at construction; no public setter can change it afterwards.
    this.isMixed = mixed;
  }

  /// <summary>
  /// Creates a new export column of the given name, using the given type and
  /// behavior for detected type mismatches.
  /// </summary>
  /// <param name="name">Name of the column</param>
  /// <param name="type">Export Type.</param>
  /// <param name="mismatchBehavior">Mismatch behavior.</param>
  /// <param name="optionalValues"><c>True</c> if this is optional column.</param>
  /// <param name="mixedValues">True if this column was created by automagically
  /// creating export columns and some columns have values not matching the type,
  /// but whose values may be substituted with null.</param>
  public ParquetExportColumn(
    string name,
    ParquetExportType type,
    TypeMismatchHandling mismatchBehavior = TypeMismatchHandling.WriteNullForOptionalFields,
    bool optionalValues = true,
    bool mixedValues = false)
  {
    this.Name=name;
    this.ExportType=type;
    this.IsOptional=optionalValues;
    this.MismatchBehavior=mismatchBehavior;
    MarkAsMixedIfNecessary(mixedValues);
  }

  ParquetExportType exportType;
  /// <summary>
  /// Export data type.
  /// </summary>
  public ParquetExportType ExportType
  {
    get => exportType;
    set => exportType=value;
  }

  TypeMismatchHandling mismatchBehavior;
  /// <summary>
  /// Behavior of type mismatch handling.
  /// </summary>
  public TypeMismatchHandling MismatchBehavior
  {
    get => mismatchBehavior;
    set => mismatchBehavior=value;
  }

  bool adjustedtoUTC;
  /// <summary>
  /// If this is a time or timestamp column, and this flag is true, then it is
  /// adjusted to UTC for export. when false, no adjustment is done.
  /// </summary>
  public bool IsAdjustedToUTC
  {
    get => adjustedtoUTC;
    set => adjustedtoUTC = value ;
  }
}
