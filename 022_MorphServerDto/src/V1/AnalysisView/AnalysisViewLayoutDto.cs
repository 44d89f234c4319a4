/*
 * Layout of an analysis view, grouping filter, column and sort settings with a layout mode and a
 * selected analysis object, both kept as strings.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.AnalysisView;

public sealed class AnalysisViewLayoutDto
{
	public List<AnalysisViewFilterDto> Filters { get; set; }

	public List<AnalysisViewColumnDto> Columns { get; set; }

	public AnalysisViewSortDto Sort { get; set; }

	public string LayoutMode { get; set; }

	public string SelectedAnalysisObject { get; set; }
}
