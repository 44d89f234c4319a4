namespace Morph.DataDrivers.Parquet;

using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using ParquetSharp;
using ParquetSharp.IO;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.DataServices;

using Morph.CSContracts.Localization;

/// <summary>
/// Implements the exporting of data to Parquet format.
/// </summary>
/// <remarks>
/// <para>To use the driver you must first create the instance of this class calling the
/// proper class constructor. The constructor has overrides depending on the data to be saved and the degree
/// of control the user wants to have. Once an instance of the driver is available, you can call the
/// <see cref="ExportToFile(string,CancellationToken)"/> or <see cref="ExportToStream(Stream,
/// List{string},CancellationToken)"/> to save the data to a file on disk or
/// to another stream.
/// </para>
/// <para>The class provides some static utility methods to quickly save the data to a file on disk:
/// the <see cref="RunQuickExport(string,Field[],CancellationToken)"/> saves the data to a file on disk
/// using the default Parquet coding and compression. No optional column or metadata will be saved
/// to the file.
/// </para>
/// </remarks>
public class ParquetExportDriver
{
  /// <summary>
  /// Export options.
  /// </summary>
  public ParquetExportToFileOptions Options
  {
    get => options;
    set => options=value;
  }

#pragma warning disable
  /// <summary>
  /// Stores the export options.
  /// </summary>
#pragma warning restore
  ParquetExportToFileOptions options;

  readonly Dataset dataset;

  /// <summary>
  /// Inner dataset being exported.
  /// </summary>
  public Dataset Dataset => dataset;

  ParquetExportColumn[] exportColumns = [];

  /// <summary>
  /// List of column export information.
  /// </summary>
  public ParquetExportColumn[] ExportColumns
  {
    get => exportColumns;
    set => exportColumns = value;
  }

  /// <summary>
  /// Creates an instance of the driver class.
  /// </summary>
  /// <param name="dataset">The inner dataset being exported.</param>
  /// <param name="options">An instance of export options data class.</param>
  /// <exception cref="ArgumentNullException">In case of bad arguments.</exception>
  public ParquetExportDriver(Dataset dataset, ParquetExportToFileOptions options)
  {
    if(dataset==null)
      throw new ArgumentNullException(nameof(dataset));
    this.dataset=dataset;
    Options=options;
    // Without explicit columns, every dataset field gets a detected export column using the
    // options' default mismatch handling.
    ExportColumns = MakeBasicExportColumns(dataset.Fields, options.DefaultTypeMismatchBehavior);
  }

  /// <summary>
  /// Makes a set of basic export columns of string type from the given fields.
  /// </summary>
  /// <param name="fields">Fields.</param>
  /// <param name="defaultTypeMismatchBehavior">Default behavior for type mismatch errors during output.</param>
  /// <returns>Array of new export columns.</returns>
  public static ParquetExportColumn[] MakeBasicExportColumns(
    Field[] fields,
    TypeMismatchHandling defaultTypeMismatchBehavior)
    => fields.Select(a => ParquetExportColumn.CreateForFieldType(a, defaultTypeMismatchBehavior)).ToArray();

  /// <summary>
  /// Creates an instance of export driver that uses the given export columns.
  /// </summary>
  /// <param name="dataset">The dataset to export.</param>
  /// <param name="exportColumns">Information about export columns.</param>
  /// <param name="options">Export options.</param>
  /// <exception cref="ArgumentNullException">In case of bad arguments.</exception>
  public ParquetExportDriver(
    Dataset dataset,
    ParquetExportColumn[] exportColumns,
    ParquetExportToFileOptions options)
  {
    if(dataset==null)
      throw new ArgumentNullException(nameof(dataset));
    // Unlike the other constructor, the given columns are used as they are, with no detection.
    if(exportColumns==null)
      throw new ArgumentNullException(nameof(exportColumns));
    this.dataset=dataset;
    Options=options;
    ExportColumns=exportColumns;
  }

  /// <summary>
  /// Setup export columns based on what actions says about that.
  /// </summary>
  /// <param name="actionColumns">Information about columns from action.</param>
  /// <param name="ds">The array of fields in the dataset being exported.</param>
  public void SetupExportColumns(ExportApacheParquetColumnCollection actionColumns, Field[] ds)
  {
    (Field morphCol, ExportApacheParquetColumn action)[] colsToExport =
      actionColumns.Select(a => (DatasetModule.SelectField(a.Name,ds),a)).ToArray();
    var exportColumns = new List<ParquetExportColumn>();
    foreach(var (morphCol, action) in colsToExport)
    {
      // Detection runs first only to get a column object; the type and optionality from the action
      // then overwrite the detected values.
      var ec = ParquetExportColumn.CreateForFieldType(morphCol,Options.DefaultTypeMismatchBehavior);
      ec.IsAdjustedToUTC = action.IsAdjustedToUTC;
      ec.IsOptional = action.CanBeNull;
      var withSign = !action.Unsigned;
      // Unsigned only matters for Integer columns, which become UInt64 instead of Int64.
      ec.ExportType = MapColumnType(action.Type,withSign);
      exportColumns.Add(ec);
    }
    this.ExportColumns = exportColumns.ToArray();
  }

  /// <summary>
  /// Converts the action column type to the correct export column type.
  /// </summary>
  /// <param name="actionType">The type being converted.</param>
  /// <param name="withSign">True for signed integer types, false for unsigned integer types.</param>
  /// <returns>Corresponding export type.</returns>
  /// <exception cref="ArgumentException">In case of bad argument.</exception>
  internal static ParquetExportType MapColumnType(ApacheParquetColumnType actionType, bool withSign)
  {
    switch(actionType)
    {
      case ApacheParquetColumnType.Text: return ParquetExportType.String;
      // The action's Float type (its decimal numbers) maps to Float, not to the Parquet decimal export type.
      case ApacheParquetColumnType.Float: return ParquetExportType.Float;
      case ApacheParquetColumnType.Double: return ParquetExportType.Double;
      case ApacheParquetColumnType.Boolean: return ParquetExportType.Bool;
      case ApacheParquetColumnType.Uuid: return ParquetExportType.Guid;
      case ApacheParquetColumnType.Timestamp: return ParquetExportType.TimestampMillis;
      case ApacheParquetColumnType.Int64:
        return withSign ? ParquetExportType.Int64 : ParquetExportType.UInt64;
      // New action column types must be added here, or setup fails with this exception.
      default: throw new ArgumentException("Unknown action type");
    }
  }

  /// <summary>
  /// Runs a quick data export of the given fields to the given file.
  /// </summary>
  /// <param name="fileName">Path to file being written.</param>
  /// <param name="ds">The data being exported.</param>
  /// <param name="cancellationToken">The cancellation token.</param>
  public static void RunQuickExport(string fileName, Field[] ds, CancellationToken cancellationToken) =>
    new ParquetExportDriver(
        new Dataset(ds),
        new ParquetExportToFileOptions
        {
          FileExistsOption = FileExistsOptionWithRename.Overwrite
        })
      .ExportToFile(fileName, cancellationToken);

  /// <summary>
  /// Runs a quick data export of the given dataset to the given stream.
  /// </summary>
  /// <param name="stream">Target stream to save to.</param>
  /// <param name="ds">The data being saved.</param>
  /// <param name="cancellationToken">The cancellation token.</param>
  public static void RunQuickExport(Stream stream, Field[] ds, CancellationToken cancellationToken)
  {
    if(ds == null) throw new ArgumentNullException(nameof(ds));
    if(stream == null) throw new ArgumentNullException(nameof(stream));
    new ParquetExportDriver(
        new Dataset(ds),
        new ParquetExportToFileOptions
        {
          FileExistsOption = FileExistsOptionWithRename.Overwrite
        })
      .ExportToStream(stream, new List<string>(),cancellationToken);
  }

  /// <summary>
  /// Exports the given dataset to the given file.
  /// </summary>
  /// <param name="fileName">Target file.</param>
  /// <param name="token">Cancellation token.</param>
  /// <returns>List of warnings generated during export.</returns>
  public string[] ExportToFile(
    string fileName,
    CancellationToken token)
  {
    StringUtil.EnsureNonEmptyStringArgument(fileName, nameof(fileName));
    token.ThrowIfCancellationRequested();
    var warnings = new List<String>();
    FileSystemUtil.ExportThroughTempFile(
      fileName,
      Options.FileExistsOption,
      token,
      (string tempName) =>
      {
        using var fs = new FileStream(tempName, FileMode.Create, FileAccess.Write, FileShare.Write);
        ExportToStream(fs, warnings, token);
      });
    return warnings.ToArray();
  }

  Dictionary<string,string> metadata;

  /// <summary>
  /// The Metadata for the exported Parquet file.
  /// </summary>
  public Dictionary<string, string> Metadata
  {
    get => metadata;
    set => metadata = value;
  }

  /// <summary>
  /// Exports data to the given stream.
  /// </summary>
  /// <param name="stream">Target stream.</param>
  /// <param name="warnings">List of warnings to return.</param>
  /// <param name="token">Cancellation token.</param>
  public void ExportToStream(Stream stream, List<string> warnings, CancellationToken token)
  {
    if(ExportColumns!=null)
    {
      // Int96 timestamps are reported as a warning rather than an error, so the export still
      // continues.
      if(ExportColumns.Any(a=>a.ExportType==ParquetExportType.Int96Timestamp))
      {
        warnings.Add(Localizer.Localize("FFIExportParquetTimestampInt96NotWritableWarning"));
      }
    }
    // The managed stream is created with true as its second argument and disposed after the
    // export.
    using var mStream = new ManagedOutputStream(stream, true);
    RunExportInner(mStream, warnings, token);
  }

  ParquetSharp.Column[] MakeSparkSharpColumns(ParquetExportColumn[] exportColumns, List<IDisposable> logicalTypeOverrides)
  {
    if(ExportColumns == null)
      return null;
    return exportColumns.Select(a=>{
      var ltr = ParquetExportColumn.CreateOverrideLogicalType(a);
      if(ltr!=null) {
        // Logical type objects are collected so the caller can dispose them only after the file
        // writer is finished with them.
        logicalTypeOverrides.Add(ltr);
      }
      return new ParquetSharp.Column(
        a.ElementType,a.Name,ltr);
    }).ToArray();
  }

  void RunExportInner(ManagedOutputStream stream, List<string> warnings, CancellationToken token)
  {
    var ecs = BuildExportColumns();
    var fields = Dataset.Fields;
    var columnWriters = new Dictionary<int,ParquetColumnWriterBase>(fields.Length);

    // part 2 - make column writers over the data.
    (Field,ParquetExportColumn)[] orderedByDatasetFields =
      ecs.Select(a => (Dataset.FindField(a.Name).Value, a)).ToArray();
    for(var i=0;i<orderedByDatasetFields.Length;i++)
    {
      var (field,ec) = orderedByDatasetFields[i];
      // An Unknown type cannot be written, so export stops before any file content is produced.
      if(ec.ExportType == ParquetExportType.Unknown)
        throw new UnsupportedColumnType(
          string.Format(Localizer.Localize("FFIParquetColumnIsMixedOrUnknown"), ec.Name));

      // build field writer
      if(!ParquetConverterRegistry.TryGetConverter(ec,out var converter))
        throw new UnsupportedColumnType(
          string.Format(Localizer.Localize("FFIParquetColumnIsMixedOrUnknown"), ec.Name));
      // Column writers are all created before the file is opened, so an unsupported column fails
      // without a partly written file.
      var fieldWriter = converter.CreateColumn(field.Column,ec,token);
      columnWriters.Add(i,fieldWriter);
    }

    var rowCount = Dataset.Length;
    var logicalTypeOverrides = new List<IDisposable>();
    try
    {
      var decls = MakeSparkSharpColumns(ecs, logicalTypeOverrides);
      using var parquet = new ParquetFileWriter(stream, decls, Options.Compression, Metadata);
      using(var gs = parquet.AppendRowGroup())
      {
        // All rows go into a single row group, and columns must be written in schema order because
        // NextColumn advances one column at a time.
        for(var i = 0; i < parquet.Schema.NumColumns; i++)
          WriteColumn(gs, i);
      }
      // Close runs before the logical type overrides are disposed in the finally block.
      parquet.Close();
    }
    finally
    {
      foreach(var x in logicalTypeOverrides)
        x.Dispose();
    }

    // part 1 - determine what to export.
    ParquetExportColumn[] BuildExportColumns()
    {
      if(Options.AutoExportAllColumns)
      {
        // Detection per field is independent, so it runs in parallel; the result is sorted
        // afterwards because parallel order is not guaranteed.
        var ecols = Dataset.Fields.ToList().AsParallel().Select(a =>
        {
          var (optional, mixed, exportType) = ParquetUtils.DetectBasicExportType(a.Column.HasNothing, a.Column.GetVocabulary());
          return new ParquetExportColumn(
            a.Name,
            exportType==ParquetExportType.Unknown?ParquetExportType.StringIgnoreErrors:exportType,
            TypeMismatchHandling.WriteNullForOptionalFields,
            optional || mixed,
            mixed);
        }).ToArray();

        // log warnings for the exported of mixed types
        var numMixed = ecols.Count(a=>a.IsMixed);
        if(numMixed>0)
        {
          var firstMixedColumnName = ecols.First(a=>a.IsMixed)?.Name;
          // One warning covers all mixed columns; for example three mixed columns name the first
          // and add "and 2 other column(s)".
          var warn = $"Used mixed type for export column {firstMixedColumnName}"
                   +(numMixed>1? $" and {numMixed-1} other column(s) " : " ")
                   +$"because of detected type mismatch errors";
          warnings.Add(warn);
        }
        return ecols
          .OrderBy(GetFieldOrder)
          .ToArray();
      }
      else
      {
        return ExportColumns;
      }
    }

    int GetFieldOrder(ParquetExportColumn column)
    {
      var index = Dataset.FindFieldIndex(column.Name);
      // Columns whose name is not found sort last.
      return OptionExt.IsSome(index) ? index.Value : int.MaxValue;
    }

    // part 3 - actually write the data out.
    void WriteColumn(RowGroupWriter gs,int columnIndex)
    {
      // This indexes the dataset fields by schema position, which matches only when export columns
      // follow dataset field order.
      var field=fields[columnIndex];
      var ec=ecs[columnIndex];
      var gr=columnWriters[columnIndex];
      using var cwForSharp = gs.NextColumn();
      gr.WriteValue(rowCount, cwForSharp);
    }
  }
}
