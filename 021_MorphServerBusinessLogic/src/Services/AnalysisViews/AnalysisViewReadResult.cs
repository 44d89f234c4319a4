namespace Morph.Server.BusinessLogic.Services.AnalysisViews;

/// <summary>
/// What a read returns: the view and whether the reader may change it.
/// </summary>
public sealed class AnalysisViewReadResult
{
	/// <summary>The analysis view XML; <c>null</c> when the source has none.</summary>
	public string? AnalysisViewXml { get; init; }

	/// <summary>Whether the reader holds the save permission for this source.</summary>
	public bool CanSave { get; init; }
}
