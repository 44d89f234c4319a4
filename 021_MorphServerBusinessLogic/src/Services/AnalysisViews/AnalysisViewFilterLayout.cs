using Morph.CSContracts;

namespace Morph.Server.BusinessLogic.Services.AnalysisViews;

/// <summary>
/// A filter of an analysis view as edited by a client.
/// </summary>
public sealed class AnalysisViewFilterLayout
{
	public string? ColumnName { get; set; }

	/// <summary>
	/// Clamped to 225..600 when merged, so 100 is stored as 225 and 900 as 600.
	/// </summary>
	public int Width { get; set; }

	/// <summary>
	/// Copied unclamped into the filter's presentation info.
	/// </summary>
	public int ValueColumnWidth { get; set; }

	public int CountColumnWidth { get; set; }

	public FilterSortColumn SortColumn { get; set; }

	public SortOrderWithNone SortOrder { get; set; }
}
