/*
 * Sort setting of an analysis view: a column name and a sort order string.
 */
namespace Morph.Server.Dto.V1.AnalysisView;

public sealed class AnalysisViewSortDto
{
	public string ColumnName { get; set; }

	public string SortOrder { get; set; }
}
