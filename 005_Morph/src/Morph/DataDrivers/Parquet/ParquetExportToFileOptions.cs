namespace Morph.DataDrivers.Parquet;

using System;
using ParquetSharp;

using Morph.CSContracts;
using Morph.CSContracts.Actions;

using CSF=Morph.FSContracts;

/// <summary>
/// Provides the options for exporting data to Apache Parquet.
/// </summary>
public struct ParquetExportToFileOptions
{
  /// <summary>
  /// Export file exists behavior.
  /// </summary>
  public FileExistsOptionWithRename FileExistsOption;
    /// <summary>
  /// Default behavior for handling type mismatches during Parquet export.
  /// </summary>
  public TypeMismatchHandling DefaultTypeMismatchBehavior;

  /// <summary>
  /// Compression to use for Parquet export.
  /// </summary>
  public Compression Compression;

  /// <summary>
  /// When true, all dataset columns will be used for auto-export.
  /// </summary>
  public bool AutoExportAllColumns;

  /// <summary>
  /// Creates an instance of this options class to export data as specified by the
  /// given action instance.
  /// </summary>
  public ParquetExportToFileOptions(ExportApacheParquetAction action)
  {
    // Only the All mode turns on auto export; any other mode uses the configured export columns.
    AutoExportAllColumns = action.ColumnsMode==ExportApacheParquetColumnsMode.All;
    FileExistsOption = action.FileExistsOption;
    switch(action.CellMismatchOption)
    {
      case ExportApacheParquetCellMismatchOption.Fail:
        DefaultTypeMismatchBehavior = TypeMismatchHandling.Fail;
        break;
      case ExportApacheParquetCellMismatchOption.WriteNull:
        DefaultTypeMismatchBehavior = TypeMismatchHandling.WriteNullForOptionalFields;
        break;
      // Only the two known mismatch options are accepted; any other value makes construction
      // throw.
      default:
        throw new ArgumentException(nameof(action.CellMismatchOption));
    }
    // Compression is mapped one to one onto ParquetSharp values, so an unmapped setting throws
    // instead of silently picking a default.
    Compression=MapCompression(action.Compression);
  }

  /// <summary>
  /// Converts the compression setting class to file exporter class.
  /// </summary>
  /// <param name="cs">Action setting value.</param>
  /// <returns>Converted value.</returns>
  internal static Compression MapCompression(ApacheParquetCompression cs) =>
    cs switch
    {
      ApacheParquetCompression.Uncompressed => Compression.Uncompressed,
      ApacheParquetCompression.Snappy => Compression.Snappy,
      ApacheParquetCompression.Gzip => Compression.Gzip,
      ApacheParquetCompression.Brotli => Compression.Brotli,
      ApacheParquetCompression.Zstd => Compression.Zstd,
      ApacheParquetCompression.Lz4 => Compression.Lz4,
      ApacheParquetCompression.Lz4Frame => Compression.Lz4Frame,
      ApacheParquetCompression.Lzo => Compression.Lzo,
      ApacheParquetCompression.Bz2 => Compression.Bz2,
      ApacheParquetCompression.Lz4Hadoop => Compression.Lz4Hadoop,
      _ => throw new ArgumentException(nameof(cs))
    };
}
