using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// The core of a facet over its field: what a saved facet state restores (FacetSavedStateBase.SpecificRestore)
/// and a facet view holds (FacetViewBase.internalBackingField). It saves itself back into a saved state of its
/// own kind; the selection goes along only when withData is set.
/// </summary>
public interface IFacetBackingField
{
    /// <summary>
    /// The field proxy (vocabulary and counts) the facet works on.
    /// </summary>
    IFacetFieldProxy UsedFields { get; }

    /// <summary>
    /// The fields of the dataset the facet reads.
    /// </summary>
    Field[] UsedFieldArray { get; }

    FacetSavedStateBase SaveState(bool withData);

    /// <summary>
    /// A bit per used field name (its hash modulo 64): a quick test whether the facet may read a field.
    /// </summary>
    ulong NameMask => System.Linq.Enumerable.Aggregate(UsedFieldArray, 0UL, (mask, f) => mask | 1UL << (f.Name.GetHashCode() & 63));
}
