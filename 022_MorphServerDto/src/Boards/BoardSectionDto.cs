using Morph.Server.Dto.Catalog;
using Newtonsoft.Json;
using CatalogTableauRenderedFilterDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogTableauRenderedFilterDto;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// One flat contract for every section type: TypeCode (Metric, SpeedDial, Table, Charts, Text, Issues,
/// Tableau, Tasks, FileManager) says which of the other members are meaningful; the rest stay null and
/// are left out of the JSON.
/// </summary>
public class BoardSectionDto
{
    [JsonProperty("typeCode")]
    public string TypeCode { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("hideTitle")]
    public bool HideTitle { get; set; }

    [JsonProperty("id")]
    public Guid? Id { get; set; }

    [JsonProperty("rowCount", NullValueHandling = NullValueHandling.Ignore)]
    public int? RowCount { get; set; }

    [JsonProperty("source", NullValueHandling = NullValueHandling.Ignore)]
    public string Source { get; set; }

    [JsonProperty("dsetFilePath", NullValueHandling = NullValueHandling.Ignore)]
    public string DsetFilePath { get; set; }

    [JsonProperty("catalogItemId", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? CatalogItemId { get; set; }

    [JsonProperty("catalogItemCommands", NullValueHandling = NullValueHandling.Ignore)]
    public List<CatalogItemCommandDto> CatalogItemCommands { get; set; }

    [JsonProperty("chartNames", NullValueHandling = NullValueHandling.Ignore)]
    public string[] ChartNames { get; set; }

    [JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
    public string Content { get; set; }

    [JsonProperty("contentFormat", NullValueHandling = NullValueHandling.Ignore)]
    public string ContentFormat { get; set; }

    [JsonProperty("height", NullValueHandling = NullValueHandling.Ignore)]
    public double? Height { get; set; }

    [JsonProperty("heightUnit", NullValueHandling = NullValueHandling.Ignore)]
    public string HeightUnit { get; set; }

    [JsonProperty("issues", NullValueHandling = NullValueHandling.Ignore)]
    public IssueListCursorDto Issues { get; set; }

    [JsonProperty("snoozedCount", NullValueHandling = NullValueHandling.Ignore)]
    public int? SnoozedCount { get; set; }

    [JsonProperty("assetPath", NullValueHandling = NullValueHandling.Ignore)]
    public string AssetPath { get; set; }

    [JsonProperty("evaluatedUrl", NullValueHandling = NullValueHandling.Ignore)]
    public string EvaluatedUrl { get; set; }

    [JsonProperty("filters", NullValueHandling = NullValueHandling.Ignore)]
    public CatalogTableauRenderedFilterDto[] Filters { get; set; }

    [JsonProperty("toolbar", NullValueHandling = NullValueHandling.Ignore)]
    public string Toolbar { get; set; }

    [JsonProperty("groupName", NullValueHandling = NullValueHandling.Ignore)]
    public string GroupName { get; set; }

    [JsonProperty("hideOthersWorkflows", NullValueHandling = NullValueHandling.Ignore)]
    public bool? HideOthersWorkflows { get; set; }

    [JsonProperty("fileManagerSource", NullValueHandling = NullValueHandling.Ignore)]
    public string FileManagerSource { get; set; }

    [JsonProperty("fileManagerFolderPath", NullValueHandling = NullValueHandling.Ignore)]
    public string FileManagerFolderPath { get; set; }

    [JsonProperty("fileManagerConnectorName", NullValueHandling = NullValueHandling.Ignore)]
    public string FileManagerConnectorName { get; set; }

    [JsonProperty("fileManagerPartitionName", NullValueHandling = NullValueHandling.Ignore)]
    public string FileManagerPartitionName { get; set; }

    [JsonProperty("items")]
    public List<BoardSectionItemDto> Items { get; set; } = new();

    [JsonProperty("incomplete", NullValueHandling = NullValueHandling.Ignore)]
    public bool? Incomplete { get; set; }

    [JsonProperty("configurationError", NullValueHandling = NullValueHandling.Ignore)]
    public string ConfigurationError { get; set; }
}
