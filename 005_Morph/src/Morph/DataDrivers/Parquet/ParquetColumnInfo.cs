using System;
using ParquetSharp;
using Morph.CSContracts;

namespace Morph.DataDrivers.Parquet;

/// <summary>
/// Describes a Parquet column.
/// </summary>
public class ParquetColumnInfo
{
  /// <summary>
  /// Creates an instance of the class.
  /// </summary>
  public ParquetColumnInfo(
    string name,
    string path,
    PhysicalType pt,
    LogicalTypeEnum lt,
    Type elt)
  {
    // Every property is set only here through private setters, so an instance describes one column
    // and never changes after construction.
    Name = name;
    Path = path;
    PhysicalType = pt;
    LogicalType = lt;
    ElementType = elt;
    // GetElementTypeName reports both whether the element type is supported and its display name,
    // so both properties come from one lookup and cannot disagree.
    var (supported, eltName) = ParquetUtils.GetElementTypeName(elt);
    ElementTypeName = eltName;
    IsTypeSupported = supported;
    // DbColumnType is derived from the same element type, so it stays consistent with
    // ElementTypeName and IsTypeSupported.
    DbColumnType = ParquetUtils.GetDbColumnType(elt);
  }

  string name = string.Empty;

  /// <summary>
  /// Name of the column.
  /// </summary>
  public string Name
  {
    get => name;
    private set => name = value;
  }

  string path = string.Empty;

  /// <summary>
  /// The column path.
  /// </summary>
  public string Path
  {
    get => path;
    private set => path = value;
  }

  PhysicalType physicalType;

  /// <summary>
  /// Parquet type of the physical column.
  /// </summary>
  public PhysicalType PhysicalType
  {
    get => physicalType;
    private set => physicalType = value;
  }

  LogicalTypeEnum logicalType;

  /// <summary>
  /// Parquet logical type of the column.
  /// </summary>
  public LogicalTypeEnum LogicalType
  {
    get => logicalType;
    private set => logicalType = value;
  }

  Type elementType;
  /// <summary>
  /// Element type of the column (when interpreted by C#).
  /// </summary>
  public Type ElementType
  {
    get => elementType;
    private set => elementType = value;
  }

  /// <summary>
  /// Name of physical Parquet type.
  /// </summary>
  public string PhysicalTypeName => PhysicalType.ToString();

  /// <summary>
  /// Name of the logical Parquet type.
  /// </summary>
  public string LogicalTypeName => LogicalType.ToString();

  DbColumnType dbColumnType;

  /// <summary>
  /// Database column type of the column.
  /// </summary>
  public DbColumnType DbColumnType
  {
    get => dbColumnType;
    private set => dbColumnType = value;
  }

  string elementTypeName = string.Empty;

  /// <summary>
  /// Name of the C# type.
  /// </summary>
  public string ElementTypeName
  {
    get => elementTypeName;
    private set => elementTypeName = value;
  }

  bool isTypeSupported;

  /// <summary>
  /// Returns true when the element type of this <see cref="ParquetColumnInfo"/> is supported by this driver.
  /// </summary>
  public bool IsTypeSupported
  {
    get => isTypeSupported;
    private set => isTypeSupported = value;
  }
}
