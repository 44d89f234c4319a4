using Morph.CSContracts;

namespace Morph.Server.BusinessLogic.Services.AnalysisViews;

/// <summary>
/// The sort order of an analysis view as edited by a client.
/// </summary>
public sealed class AnalysisViewSortLayout
{
	/// <summary>
	/// Becomes the view's only sort description.
	/// </summary>
	public string? ColumnName { get; set; }

	/// <summary>
	/// Has no "none" value; leave Sort null for no sort.
	/// </summary>
	public SortOrder SortOrder { get; set; }
}
