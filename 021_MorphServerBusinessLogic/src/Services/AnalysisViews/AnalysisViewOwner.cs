using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Services.AnalysisViews;

/// <summary>
/// The single attachment point a caller's provenance resolved to, ready to serve or save.
/// </summary>
public sealed class AnalysisViewOwner
{
	/// <summary>
	/// Decides which repository stores the view and which permissions apply.
	/// </summary>
	public AnalysisViewOwnerKind Kind { get; init; }

	/// <summary>The resolved <c>Catalog.ItemId</c> or <c>Querybooks.QueryId</c>.</summary>
	public Guid Id { get; init; }

	/// <summary>
	/// The resolved catalog entity type; <c>null</c> for <see cref="AnalysisViewOwnerKind.Query"/>.
	/// </summary>
	public CatalogEntityType? EntityType { get; init; }

	/// <summary>The owner's own saved document — the merge base for a save, and the view served when one is stored.</summary>
	public string? StoredAnalysisViewXml { get; init; }
}
