/*
 * One named filter value for a Tableau asset, with a type hint drawn from the nested TypeHints
 * constants.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public sealed class TableauAssetFilterDto
{
  /// <summary>
  /// Values for TypeHint. Text and numbers share one hint, TextOrNumber.
  /// </summary>
  public static class TypeHints
  {
    public const string TextOrNumber = "TextOrNumber";
    public const string Date = "Date";
    public const string Boolean = "Boolean";
  }

  public TableauAssetFilterDto()
  {
  }

  [DataMember(Name = "name")]
  public string Name { get; set; }

  [DataMember(Name = "value")]
  public string Value { get; set; }

  [DataMember(Name = "multipleValues")]
  public bool MultipleValues { get; set; }

  /// <summary>
  /// Accompanies MultipleValues. This class neither splits Value nor checks the separator.
  /// </summary>
  [DataMember(Name = "separator")]
  public string Separator { get; set; }

  [DataMember(Name = "typeHint")]
  public string TypeHint { get; set; }
}
