namespace Morph.CSContracts.Facets;

/// <summary>
/// A facet core that filters the rows of one field by a selection of its own (thresholds zones, text lengths,
/// pattern matches), restored from a ThresholdsSavedState, TextLengthSavedState or RegexSavedState.
/// </summary>
public interface IBasicFacet : IFacetBackingField
{
}
