/*
 * Turns analysis-view read results into response DTOs, and turns incoming provenance and layout
 * DTOs into business structures while validating them. Layout conversion passes filters, columns
 * and sort through per-item converters that share the width and enum helpers. The first invalid
 * value throws a DataValidationError naming a field path such as layout.filters[2].width, so a
 * request is rejected as a whole rather than partly applied.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1;

using Morph.CSContracts;
using Morph.Server.BusinessLogic.Services.AnalysisViews;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.Dto.V1.AnalysisView;

/// <summary>
/// Builds analysis view DTOs and converts them into business-logic structures.
/// </summary>
public static class AnalysisViewDtoBuilder
{
    /// <summary>
    /// Inclusive upper bound for every width: ToWidth accepts 1 through 10,000 and rejects 10,001.
    /// </summary>
    private const int MaxWidth = 10_000;

    /// <summary>
    /// Builds the analysis-view response DTO.
    /// </summary>
    /// <param name="result">Read result.</param>
    /// <returns>Response DTO.</returns>
    public static AnalysisViewDto ToDto(AnalysisViewReadResult result)
    {
        return new AnalysisViewDto
        {
            AnalysisViewXml = result.AnalysisViewXml,
            CanSave = result.CanSave
        };
    }

    /// <summary>
    /// Converts authoritative result provenance values into save provenance.
    /// </summary>
    /// <param name="catalogItemId">Catalog item ID.</param>
    /// <param name="queryId">Saved query ID.</param>
    /// <param name="sourceResultId">Result-history ID.</param>
    /// <returns>Provenance value.</returns>
    public static AnalysisViewProvenance ToProvenance(Guid? catalogItemId, Guid? queryId, string? sourceResultId)
    {
        // A blank or whitespace-only source result ID is stored as null, and any other value is
        // trimmed, so "  r1 " becomes "r1".
        return new AnalysisViewProvenance
        {
            CatalogItemId = catalogItemId,
            QueryId = queryId,
            SourceResultId = string.IsNullOrWhiteSpace(sourceResultId) ? null : sourceResultId.Trim()
        };
    }

    /// <summary>
    /// Converts a transport provenance DTO into save provenance.
    /// </summary>
    /// <param name="dto">Provenance request DTO.</param>
    /// <returns>Provenance value.</returns>
    public static AnalysisViewProvenance ToProvenance(AnalysisViewProvenanceDto? dto)
    {
        // Provenance is mandatory, unlike the layout's sort, but its inner values are passed on
        // unchecked and may each be null.
        if (dto == null)
        {
            throw new DataValidationError("provenance", "Provenance is required.");
        }

        return ToProvenance(dto.CatalogItemId, dto.QueryId, dto.SourceResultId);
    }

    /// <summary>
    /// Converts the layout DTO to the business-logic layout.
    /// </summary>
    /// <param name="dto">Layout request DTO.</param>
    /// <returns>Business layout.</returns>
    public static AnalysisViewLayout ToLayout(AnalysisViewLayoutDto? dto)
    {
        if (dto == null)
        {
            throw new DataValidationError("layout", "Layout is required.");
        }

        // Null and empty are treated differently: a missing array is rejected, while an empty
        // array is accepted and clears the saved filters or columns.
        if (dto.Filters == null)
        {
            throw new DataValidationError(
                "layout.filters",
                "Filters are required. Send an empty array to clear them.");
        }
        if (dto.Columns == null)
        {
            throw new DataValidationError(
                "layout.columns",
                "Columns are required. Send an empty array to clear them.");
        }

        // Each item is converted before the duplicate check runs, so an invalid item throws first.
        // An absent layout mode falls back to table, and a blank selected object is stored as null
        // without trimming.
        return new AnalysisViewLayout
        {
            Filters = RequireDistinctColumns(
                dto.Filters.Select(ToFilter).ToList(),
                f => f.ColumnName,
                "layout.filters"),
            Columns = RequireDistinctColumns(
                dto.Columns.Select(ToColumn).ToList(),
                c => c.ColumnName,
                "layout.columns"),
            Sort = ToSort(dto.Sort),
            LayoutMode = ParseEnum(
                dto.LayoutMode,
                "layout.layoutMode",
                AnalysisViewLayoutMode.table),
            SelectedAnalysisObject = string.IsNullOrWhiteSpace(dto.SelectedAnalysisObject)
                ? null
                : dto.SelectedAnalysisObject
        };
    }

    /// <summary>
    /// The index comes from Select's overload and feeds the error path. ColumnName is assigned
    /// first, so a null entry fails there with a column-name error before dto.Width is read. Absent
    /// widths default to 225 overall, 120 for values and 80 for counts.
    /// </summary>
    private static AnalysisViewFilterLayout ToFilter(AnalysisViewFilterDto dto, int index)
    {
        string prefix = $"layout.filters[{index}]";

        return new AnalysisViewFilterLayout
        {
            ColumnName = RequireColumnName(dto?.ColumnName, prefix),
            Width = ToWidth(dto.Width, prefix + ".width") ?? 225,
            ValueColumnWidth = ToWidth(dto.ValueColumnWidth, prefix + ".valueColumnWidth")
                ?? 120,
            CountColumnWidth = ToWidth(dto.CountColumnWidth, prefix + ".countColumnWidth")
                ?? 80,
            SortColumn = ParseEnum(dto.SortColumn, prefix + ".sortColumn", FilterSortColumn.Value),
            SortOrder = ParseEnum(dto.SortOrder, prefix + ".sortOrder", SortOrderWithNone.None)
        };
    }

    private static AnalysisViewColumnLayout ToColumn(AnalysisViewColumnDto dto, int index)
    {
        string prefix = $"layout.columns[{index}]";

        // Unlike a filter, a column keeps a null width when none is sent, because no default is
        // applied.
        return new AnalysisViewColumnLayout
        {
            ColumnName = RequireColumnName(dto?.ColumnName, prefix),
            Width = ToWidth(dto.Width, prefix + ".width")
        };
    }

    private static AnalysisViewSortLayout? ToSort(AnalysisViewSortDto? dto)
    {
        // A missing sort leaves the view unsorted; a present sort requires a column name, and its
        // order defaults to Ascending.
        if (dto == null)
        {
            return null;
        }

        return new AnalysisViewSortLayout
        {
            ColumnName = RequireColumnName(dto.ColumnName, "layout.sort"),
            SortOrder = ParseEnum(dto.SortOrder, "layout.sort.sortOrder", SortOrder.Ascending)
        };
    }

    private static List<T> RequireDistinctColumns<T>(List<T> items, Func<T, string> columnName, string field)
    {
        // Grouping is ordinal, so "Sales" and "sales" count as different columns; only the first
        // repeated name found is reported.
        var duplicate = items
            .GroupBy(columnName, StringComparer.Ordinal)
            .FirstOrDefault(group => group.Count() > 1);
        if (duplicate != null)
        {
            throw new DataValidationError(field, $"Column '{duplicate.Key}' appears more than once.");
        }

        return items;
    }

    private static string RequireColumnName(string? columnName, string field)
    {
        if (string.IsNullOrWhiteSpace(columnName))
        {
            throw new DataValidationError(field + ".columnName", "A column name is required.");
        }

        return columnName;
    }

    private static int? ToWidth(double? width, string field)
    {
        if (!width.HasValue)
        {
            return null;
        }
        // The fraction check runs before the range check, so 0.5 gets the whole-number error and 0
        // gets the range error; 225.0 passes and is cast to 225.
        if (Math.Abs(width.Value % 1) > double.Epsilon)
        {
            throw new DataValidationError(field, "Width must be a whole number.");
        }
        if (width.Value <= 0 || width.Value > MaxWidth)
        {
            throw new DataValidationError(field, $"Width must be between 1 and {MaxWidth}.");
        }

        return (int)width.Value;
    }

    private static T ParseEnum<T>(string? value, string field, T fallback)
        where T : struct, Enum
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return fallback;
        }
        // Parsing ignores case and also accepts numeric text, so "ascending" is accepted, while
        // "99" parses but is rejected by IsDefined unless 99 is a defined value.
        if (!Enum.TryParse(value, ignoreCase: true, out T parsed)
            || !Enum.IsDefined(parsed))
        {
            throw new DataValidationError(field,
                $"'{value}' is not one of {string.Join(", ", Enum.GetNames<T>())}.");
        }

        return parsed;
    }
}
