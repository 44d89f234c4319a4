/*
 * Filter entry of an analysis view layout: its column, optional widths for the filter and its
 * value and count columns, and sort.
 */
namespace Morph.Server.Dto.V1.AnalysisView;

public sealed class AnalysisViewFilterDto
{
	public string ColumnName { get; set; }

	public double? Width { get; set; }

	public double? ValueColumnWidth { get; set; }

	public double? CountColumnWidth { get; set; }

	public string SortColumn { get; set; }

	public string SortOrder { get; set; }
}
