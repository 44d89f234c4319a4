namespace Morph.Server.BusinessLogic.Services.AnalysisViews;

/// <summary>
/// A column of an analysis view as edited by a client.
/// </summary>
public sealed class AnalysisViewColumnLayout
{
	public string? ColumnName { get; set; }

	/// <summary>
	/// Null is passed through as the column's width.
	/// </summary>
	public int? Width { get; set; }
}
