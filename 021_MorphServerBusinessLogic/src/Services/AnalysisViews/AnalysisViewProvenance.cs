namespace Morph.Server.BusinessLogic.Services.AnalysisViews;

/// <summary>
/// Identifies which document an analysis view belongs to, in the caller's own terms.
/// </summary>
public sealed class AnalysisViewProvenance
{
	/// <summary>A catalog asset: a dataset or a database query.</summary>
	public Guid? CatalogItemId { get; set; }

	/// <summary>A querybook query.</summary>
	public Guid? QueryId { get; set; }

	/// <summary>
	/// The result of the run that produced the data the view describes. Optional: it lets the
	/// server read the source document back when the owner has none stored.
	/// </summary>
	public string? SourceResultId { get; set; }

	/// <summary>True when exactly one of the two owners is given.</summary>
	public bool HasExactlyOneOwner => CatalogItemId.HasValue ^ QueryId.HasValue;
}
