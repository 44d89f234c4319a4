/*
 * Wraps the report endpoints of the Power BI REST API and builds the body for its export-to-file
 * request. Each HTTP method chooses a group-scoped path when a workspace ID is given and a
 * "myorg/reports" path when it is not, then hands the relative URL to the base client's GET or
 * send helpers. The status and file methods take an export ID and address the "exports" path under
 * the same report as the export request. BuildExportToFileBody checks that the request's
 * configuration matches its report type and maps enums to API format strings. It also converts
 * generic filters into either a report-level filter expression for rendered reports or repeated
 * parameter values for paginated reports.
 */
using System;
using System.Data;
using Morph.CSContracts;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.DataDrivers.PowerBi.Requests;
using Morph.DataDrivers.RestApi;
using Morph.FSContracts;
using Morph.DataServices.Aux.DateTimeFormat;

namespace Morph.DataDrivers.PowerBi.Client;

/// <summary>
/// Adds no HTTP or token handling of its own; every call goes through the base class helpers with
/// the HttpClient and token provider passed in here.
/// </summary>
public sealed class PowerBiReportClient(HttpClient httpClient, PowerBiBaseClient.AccessTokenProvider tokenProvider) :
    PowerBiBaseClient(httpClient, tokenProvider), IPowerBiReportClient
{
    /// <summary>
    /// Used by BuildDateTimeFilterValue when the parsed value has zero milliseconds, so
    /// whole-second values carry no ".000" suffix.
    /// </summary>
    private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
    private const string DateTimeWithMillisecondsFormat = "yyyy-MM-ddTHH:mm:ss.fff";

    /// <summary>
    /// With no workspace the URL is "myorg/reports"; with workspace g it becomes
    /// "myorg/groups/g/reports".
    /// </summary>
    public async Task<ApiResult<ReportsListResponseDto>> GetReportsListAsync(FSharpOption<Guid> workSpaceId, CancellationToken cancellationToken) =>
        await GetAsyncApiResult<ReportsListResponseDto>(workSpaceId.Match(a => $"myorg/groups/{a}/reports", () => "myorg/reports"), cancellationToken);

    public async Task<ApiResult<ExportJobDto>> ExportToFileAsync(FSharpOption<Guid> workSpaceId, string reportId, ExportToFileRequestDto requestDto, CancellationToken cancellationToken)
    {
        // The body is checked before the URL is built, so a missing body fails without any request
        // being sent; reportId is inserted into the path as given.
        if (requestDto == null)
            throw new ArgumentNullException(nameof(requestDto));
        string url = workSpaceId.Match(a => $"myorg/groups/{a}/reports/{reportId}/ExportTo", () => $"myorg/reports/{reportId}/ExportTo");
        return await SendAsyncApiResult<ExportJobDto, ExportToFileRequestDto>(HttpMethod.Post, url, requestDto, cancellationToken);
    }

    // GET /myorg/groups/{groupId}/reports/{reportId}/exports/{exportId} — returns export job status.
    public async Task<ApiResult<ExportJobDto>> GetExportToFileStatusAsync(FSharpOption<Guid> workSpaceId, string reportId, string exportId, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(exportId))
            throw new ArgumentException("Export ID cannot be null, empty or consist of whitespace only.", nameof(exportId));
        // Escaping keeps characters such as '/' or '?' in the export ID from changing the path or
        // starting a query string.
        exportId = Uri.EscapeDataString(exportId);
        string url = workSpaceId.Match(
            a => $"myorg/groups/{a}/reports/{reportId}/exports/{exportId}",
            () => $"myorg/reports/{reportId}/exports/{exportId}");
        return await GetAsyncApiResult<ExportJobDto>(url, cancellationToken);
    }

    // GET /myorg/groups/{groupId}/reports/{reportId}/exports/{exportId}/file — returns binary stream.
    public async Task<ApiResult<Stream>> GetFileOfExportToFileAsync(FSharpOption<Guid> workSpaceId, string reportId, string exportId, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(exportId))
            throw new ArgumentException("Export ID cannot be null, empty or consist of whitespace only.", nameof(exportId));
        // Escaped for the same reason as in the status call, so both calls address the same export
        // segment.
        exportId = Uri.EscapeDataString(exportId);
        string url = workSpaceId.Match(
            a => $"myorg/groups/{a}/reports/{reportId}/exports/{exportId}/file",
            () => $"myorg/reports/{reportId}/exports/{exportId}/file");
        return await GetAsyncApiResult<Stream>(url, cancellationToken);
    }

    public async Task<ApiResult<ReportPagesResponseDto>> GetReportPagesAsync(FSharpOption<Guid> workSpaceId, string reportId, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(reportId))
            throw new ArgumentException("Report ID cannot be null, empty or consist of whitespace only.", nameof(reportId));
        string url = workSpaceId.Match(a => $"myorg/groups/{a}/reports/{reportId}/pages", () => $"myorg/reports/{reportId}/pages");
        return await GetAsyncApiResult<ReportPagesResponseDto>(url, cancellationToken);
    }

    public ExportToFileRequestDto BuildExportToFileBody(ExportReportToFileRequest request)
    {
        if (request == null)
            throw new ArgumentNullException(nameof(request));
        // Each branch requires its own configuration object and rejects the other one, so a
        // request carrying both or neither never reaches the API.
        switch (request.ReportType)
        {
            case PowerBiReportType.PowerBiReport:
            {
                if (request.Rendered == null)
                    throw new PowerBiException("Rendered report configuration is required for Rendered report type.", null);
                if (request.Paginated != null)
                    throw new PowerBiException("Paginated report configuration should not be set for Rendered report type.", null);
                // An enum value with no mapping throws ArgumentOutOfRangeException rather than
                // sending an unknown format.
                string format = request.Rendered.FileType switch
                {
                    PowerBiRenderedExportFileType.Pdf => "PDF",
                    PowerBiRenderedExportFileType.Pptx => "PPTX",
                    PowerBiRenderedExportFileType.Png => "PNG",
                    _ => throw new ArgumentOutOfRangeException(nameof(request.Rendered.FileType), request.Rendered.FileType, null)
                };
                var requestDto = new ExportToFileRequestDto { Format = format };
                var reportConfiguration = new PowerBiReportConfigurationDto()
                {
                    Settings = (request.Rendered.Locale == null && request.Rendered.IncludeHiddenPages == null)
                        ? null
                        : new ExportSettingsDto()
                        {
                            Locale = request.Rendered.Locale,
                            IncludeHiddenPages = request.Rendered.IncludeHiddenPages
                        },
                    // HERE WE SPECIFY WHICH SHEET TO EXPORT
                    Pages =
                        string.IsNullOrWhiteSpace(request.Rendered.PageName)
                            ? null
                            : new[] { new ExportPageDto { PageName = request.Rendered.PageName } },
                    ReportLevelFilters = BuildExportFilters(request),
                };
                
                requestDto.PowerBiReportConfiguration = reportConfiguration;
                requestDto.PaginatedReportConfiguration = null;
                return requestDto;
            }
            case PowerBiReportType.PaginatedReport:
            {
                if (request.Paginated == null)
                    throw new PowerBiException("Paginated report configuration is required for Paginated report type.", null);
                if (request.Rendered != null)
                    throw new PowerBiException("Rendered report configuration should not be set for Paginated report type.", null);
                string format = request.Paginated.FileType switch
                {
                    PowerBiPaginatedExportFileType.Pdf => "PDF",
                    PowerBiPaginatedExportFileType.Csv => "CSV",
                    PowerBiPaginatedExportFileType.Html => "HTML",
                    PowerBiPaginatedExportFileType.Mhtml => "MHTML",
                    PowerBiPaginatedExportFileType.Xml => "XML",
                    PowerBiPaginatedExportFileType.Docx => "DOCX",
                    PowerBiPaginatedExportFileType.Pptx => "PPTX",
                    PowerBiPaginatedExportFileType.Image => "IMAGE",
                    _ => throw new ArgumentOutOfRangeException(nameof(request.Paginated.FileType), request.Paginated.FileType, null)
                };
                return new ExportToFileRequestDto
                {
                    Format = format,
                    PowerBiReportConfiguration = null,
                    PaginatedReportConfiguration = new PaginatedReportConfigurationDto
                    {
                        Locale = request.Paginated.Locale,
                        ParameterValues = BuildPaginatedParameterValues(request),
                        FormatSettings = request.Paginated.FormatSettings == null || request.Paginated.FormatSettings.Count == 0
                            ? null
                            : request.Paginated.FormatSettings
                    }
                };
            }
            default:
                throw new PowerBiException($"Unsupported report type: {request.ReportType}.", null);
        }
    }

    /// <summary>
    /// Explicit paginated parameters take precedence and the generic filters are then ignored.
    /// Otherwise every value of every filter becomes its own parameter with the filter's name
    /// repeated. For example, filter Region with values East and West gives two parameters, both
    /// named Region. Filters with a blank name or null Values are skipped, and null is returned
    /// when nothing remains.
    /// </summary>
    private static PaginatedParameterDto[]? BuildPaginatedParameterValues(ExportReportToFileRequest a)
    {
        if (a.Paginated?.Parameters != null && a.Paginated.Parameters.Count > 0)
            return a.Paginated.Parameters.Select(p => new PaginatedParameterDto { Name = p.Name, Value = p.Value }).ToArray();
        if (a.Filters == null || a.Filters.Length == 0)
            return null;
        var parameters = new System.Collections.Generic.List<PaginatedParameterDto>();
        foreach (var filter in a.Filters)
        {
            if (string.IsNullOrWhiteSpace(filter.Name) || filter.Values == null)
                continue;
            foreach (var value in filter.Values)
                parameters.Add(new PaginatedParameterDto { Name = filter.Name, Value = value });
        }
        return parameters.Count == 0 ? null : parameters.ToArray();
    }

    /// <summary>
    /// Wraps the combined expression in a one-element array, or returns null so that no filter
    /// entry is sent when there is no expression.
    /// </summary>
    private static ExportFilterDto[]? BuildExportFilters(ExportReportToFileRequest a)
    {
        string? filter = BuildReportLevelFilterString(a);
        if (!string.IsNullOrWhiteSpace(filter))
            return new[] { new ExportFilterDto { Filter = filter } };
        return null;
    }

    /// <summary>
    /// A raw ReportLevelFilter on the rendered configuration wins over the generic filters.
    /// Otherwise each filter yields a clause and the non-empty clauses are joined with " and ", so
    /// filters A and B give "A-clause and B-clause".
    /// </summary>
    private static string? BuildReportLevelFilterString(ExportReportToFileRequest a)
    {
        if (!string.IsNullOrWhiteSpace(a.Rendered?.ReportLevelFilter))
            return TrimReportLevelFilterEnvelope(a.Rendered!.ReportLevelFilter!);
        if (a.Filters == null || a.Filters.Length == 0)
            return null;
        var filters = a.Filters.Select(BuildReportLevelFilterString).Where(filter => !string.IsNullOrWhiteSpace(filter)).ToArray();
        return filters.Length == 0 ? null : string.Join(" and ", filters);
    }

    /// <summary>
    /// The column name is used exactly as written. One value gives "Name eq v" and several give
    /// "Name in (v1, v2)".
    /// </summary>
    private static string? BuildReportLevelFilterString(PowerBiExportFilter? a)
    {
        if (a == null)
            return null;
        string column = a.Name;
        if (string.IsNullOrWhiteSpace(column))
            return null;
        // Blank values are dropped before formatting; if none remain the whole filter yields no
        // clause instead of an empty "in ()".
        var values = (a.Values ?? Array.Empty<string>()).Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(value => BuildReportLevelFilterValue(value, a.ColumnType)).ToArray();
        if (values.Length == 0)
            return null;
        string clause = values.Length == 1
            ? $" eq {values[0]}"
            : $" in ({string.Join(", ", values)})";
        return column + clause;
    }

    private static string? TrimReportLevelFilterEnvelope(string filter)
    {
        if (string.IsNullOrWhiteSpace(filter))
            return null;
        filter = filter.Trim();
        const string envelopePrefix = "pbi://";
        if (filter.StartsWith(envelopePrefix, StringComparison.OrdinalIgnoreCase))
            filter = filter[envelopePrefix.Length..];
        return Uri.UnescapeDataString(filter);
    }

    /// <summary>
    /// Boolean and Date values share the numeric path. Unknown throws InvalidOperationException
    /// because the value's syntax cannot be chosen, and any other unlisted value throws
    /// UnsupportedEnumValueException.
    /// </summary>
    private static string BuildReportLevelFilterValue(string value, PowerBiColumnType columnType)
    {
        return columnType switch
        {
            PowerBiColumnType.Double => BuildNumericFilterValue(value),
            PowerBiColumnType.Boolean => BuildNumericFilterValue(value),
            PowerBiColumnType.Date => BuildNumericFilterValue(value),
            PowerBiColumnType.String => BuildTextFilterValue(value),
            PowerBiColumnType.DateTime => BuildDateTimeFilterValue(value),
            PowerBiColumnType.Unknown => throw new InvalidOperationException("Column type must be specified for Power BI report-level filters."),
            _ => throw new UnsupportedEnumValueException(columnType)
        };
    }

    /// <summary>
    /// A value that Cell recognises as a number is emitted unquoted as the cell's content. Anything
    /// else falls back to quoted text, so a non-numeric value in a numeric column still yields
    /// valid syntax.
    /// </summary>
    private static string BuildNumericFilterValue(string value)
    {
        var cell = Cell.New(value);
        if (cell.IsNumber)
            return cell.Content;
        return BuildTextFilterValue(cell.Content);
    }

    /// <summary>
    /// Single quotes are doubled before quoting so they cannot end the literal early, as in O'Brien
    /// becoming O''Brien; null becomes an empty string.
    /// </summary>
    private static string BuildTextFilterValue(string? value)
        => StringUtil.InQuotes((value ?? string.Empty).Replace("'", "''"));

    private static bool TryParseDateTimeCell(string value, out DateTime dateTime)
    {
        // Both steps must succeed: a format is first detected from this single value, then the
        // value is parsed exactly with that format under the invariant culture.
        if (DateTimeFormatDetector.DetectFormat(new[] { value }, true, out var parseFormat) == FormatDetectionResult.Success
            && DateTime.TryParseExact(value, parseFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateTime))
        {
            return true;
        }
        // The out value is reset so that a failed attempt leaves default, which is then the
        // starting value passed by ref to the OA-date parse.
        dateTime = default(DateTime);
        return false;
    }

    private static string BuildDateTimeFilterValue(string value)
    {
        // Tries a detected text format first, then an OA date number. The result is "datetime"
        // followed by the quoted invariant timestamp, and milliseconds appear only when they are
        // non-zero.
        if (TryParseDateTimeCell(value, out var dateTime) || DateTimeUtil.TryParseOADate(value, ref dateTime))
        {
            string formatted = dateTime.Millisecond == 0
                ? dateTime.ToString(DateTimeFormat, System.Globalization.CultureInfo.InvariantCulture)
                : dateTime.ToString(DateTimeWithMillisecondsFormat, System.Globalization.CultureInfo.InvariantCulture);
            return "datetime" + StringUtil.InQuotes(formatted);
        }
        // A value that neither parser accepts is sent as quoted text rather than rejected.
        return BuildTextFilterValue(value);
    }
}
