/*
 * Reference to a Tableau view through its project, workbook and view, each given as an id and a
 * name, plus the connector name and a set of filters.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public sealed class TableauAssetDto
{
  public TableauAssetDto()
  {
  }

  [DataMember(Name = "connectorName")]
  public string ConnectorName { get; set; }

  [DataMember(Name = "projectId")]
  public string ProjectId { get; set; }

  [DataMember(Name = "projectName")]
  public string ProjectName { get; set; }

  [DataMember(Name = "workbookId")]
  public string WorkbookId { get; set; }

  [DataMember(Name = "workbookName")]
  public string WorkbookName { get; set; }

  [DataMember(Name = "viewId")]
  public string ViewId { get; set; }

  [DataMember(Name = "viewName")]
  public string ViewName { get; set; }

  /// <summary>
  /// Array of TableauAssetFilterDto. It stays null on a new instance because it has no initializer.
  /// </summary>
  [DataMember(Name = "filters")]
  public TableauAssetFilterDto[] Filters { get; set; }
}
