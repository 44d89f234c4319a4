namespace Morph.CSContracts.Facets;

/// <summary>
/// A facet core that a list view shows line by line (the time periods facet), restored from its saved state.
/// </summary>
public interface IFacetViewSupportEvaluator : IFacetBackingField
{
}
