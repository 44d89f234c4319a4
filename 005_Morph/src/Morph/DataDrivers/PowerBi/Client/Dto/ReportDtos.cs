using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.DataDrivers.PowerBi.Client.Dto;

/// <summary>
/// Kind of a Power BI report as the service names it.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum ReportType
{
    PowerBIReport,
    RDLReport,
    PaginatedReport
}

/// <summary>
/// Response of the Power BI "Reports - Get Reports" request.
/// </summary>
public sealed class ReportsListResponseDto
{
    [JsonProperty("value")]
    public ReportMetadataDto[] Value { get; set; }
}

/// <summary>
/// A Power BI report as the reports list returns it.
/// </summary>
public sealed class ReportMetadataDto
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("reportType")]
    public ReportType ReportType { get; set; }

    [JsonProperty("webUrl")]
    public string WebUrl { get; set; }

    [JsonProperty("embedUrl")]
    public string EmbedUrl { get; set; }

    /// <summary>The semantic model (dataset) the report reads.</summary>
    [JsonProperty("datasetId")]
    public string DatasetId { get; set; }
}

/// <summary>
/// Response of the "Reports - Get Pages" request.
/// </summary>
public sealed class ReportPagesResponseDto
{
    [JsonProperty("value")]
    public ReportPageDto[] Value { get; set; }
}

/// <summary>
/// A page of a report: its internal name and the name shown to users.
/// </summary>
public sealed class ReportPageDto
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("order")]
    public int Order { get; set; }
}

/// <summary>
/// Body of the "Reports - Export To File" request. Exactly one of the two configurations is set;
/// the unset one is left out of the body.
/// </summary>
public sealed class ExportToFileRequestDto
{
    [JsonProperty("format")]
    public string Format { get; set; }

    [JsonProperty("powerBIReportConfiguration", NullValueHandling = NullValueHandling.Ignore)]
    public PowerBiReportConfigurationDto PowerBiReportConfiguration { get; set; }

    [JsonProperty("paginatedReportConfiguration", NullValueHandling = NullValueHandling.Ignore)]
    public PaginatedReportConfigurationDto PaginatedReportConfiguration { get; set; }
}

/// <summary>
/// Export settings of a Power BI (rendered) report.
/// </summary>
public sealed class PowerBiReportConfigurationDto
{
    [JsonProperty("settings", NullValueHandling = NullValueHandling.Ignore)]
    public ExportSettingsDto Settings { get; set; }

    [JsonProperty("pages", NullValueHandling = NullValueHandling.Ignore)]
    public ExportPageDto[] Pages { get; set; }

    [JsonProperty("reportLevelFilters", NullValueHandling = NullValueHandling.Ignore)]
    public ExportFilterDto[] ReportLevelFilters { get; set; }
}

/// <summary>
/// Locale and hidden-page inclusion of a rendered export.
/// </summary>
public sealed class ExportSettingsDto
{
    [JsonProperty("locale", NullValueHandling = NullValueHandling.Ignore)]
    public string Locale { get; set; }

    [JsonProperty("includeHiddenPages", NullValueHandling = NullValueHandling.Ignore)]
    public bool? IncludeHiddenPages { get; set; }
}

/// <summary>
/// A page to export, by its internal name.
/// </summary>
public sealed class ExportPageDto
{
    [JsonProperty("pageName")]
    public string PageName { get; set; }
}

/// <summary>
/// A report-level filter of an export.
/// </summary>
public sealed class ExportFilterDto
{
    [JsonProperty("filter")]
    public string Filter { get; set; }
}

/// <summary>
/// Export settings of a paginated report.
/// </summary>
public sealed class PaginatedReportConfigurationDto
{
    [JsonProperty("locale", NullValueHandling = NullValueHandling.Ignore)]
    public string Locale { get; set; }

    [JsonProperty("parameterValues", NullValueHandling = NullValueHandling.Ignore)]
    public PaginatedParameterDto[] ParameterValues { get; set; }

    [JsonProperty("formatSettings", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, string> FormatSettings { get; set; }
}

/// <summary>
/// A parameter value of a paginated report export.
/// </summary>
public sealed class PaginatedParameterDto
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}

/// <summary>
/// An export job: its id and its state ("NotStarted", "Running", "Succeeded" or "Failed").
/// </summary>
public sealed class ExportJobDto
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }
}
