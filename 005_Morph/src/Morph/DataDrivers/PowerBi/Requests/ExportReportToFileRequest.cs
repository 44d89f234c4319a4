/*
 * Describes exporting a report to a file: the workspace, the report and its type (paginated by
 * default), the target file name with its exists option, a timeout, filters, and type-specific
 * Rendered or Paginated options, both of which start null.
 */
using Morph.CSContracts;
using Morph.DataDrivers.PowerBi.Model;

namespace Morph.DataDrivers.PowerBi.Requests;

public class ExportReportToFileRequest
{
    public WorkspaceId WorkspaceId { get; set; } = WorkspaceId.My;

    public string ReportName { get; set; } = string.Empty;

    public PowerBiReportType ReportType { get; set; } = PowerBiReportType.PaginatedReport;

    public string FileName { get; set; } = string.Empty;

    public FileExistsFailOption FileExistsOption { get; set; }

    /// <summary>
    /// Defaults to 5; the unit is set by whatever code reads this value.
    /// </summary>
    public int ExportTimeout { get; set; } = 5;

    public PowerBiExportFilter[] Filters { get; set; } = [];

    public ExportRenderedOptions Rendered { get; set; }

    public ExportPaginatedOptions Paginated { get; set; }
}
