using Morph.CSContracts;

namespace Morph.Server.BusinessLogic.Services.AnalysisViews;

/// <summary>
/// The parts of an analysis view a client edits: filters, columns, sort order and layout.
/// </summary>
public sealed class AnalysisViewLayout
{
	/// <summary>
	/// Null means the merged view has no sort order at all.
	/// </summary>
	public AnalysisViewSortLayout? Sort { get; set; }

	/// <summary>
	/// Looked up by key in the document's analysis objects when merging.
	/// </summary>
	public string? SelectedAnalysisObject { get; set; }

	/// <summary>
	/// Replaces every filter of the document on merge; an empty list removes them all.
	/// </summary>
	public List<AnalysisViewFilterLayout> Filters { get; set; } = new List<AnalysisViewFilterLayout>();

	public List<AnalysisViewColumnLayout> Columns { get; set; } = new List<AnalysisViewColumnLayout>();

	public AnalysisViewLayoutMode LayoutMode { get; set; } = AnalysisViewLayoutMode.Standard;
}
