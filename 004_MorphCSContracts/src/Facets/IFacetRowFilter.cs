using Morph.DataServices.Aux;

namespace Morph.CSContracts.Facets;

/// <summary>
/// A facet core's applied selection as a row filter, which DatasetFacetService combines into the filtered rows.
/// A core holds a pending selection (what its view shows and changes) and an applied one (what filters).
/// </summary>
internal interface IFacetRowFilter
{
    /// <summary>
    /// The applied selection keeps only some of the rows.
    /// </summary>
    bool AffectsRows { get; }

    /// <summary>
    /// The pending selection becomes the applied one.
    /// </summary>
    void Commit();

    /// <summary>
    /// The used vocabulary entries of the field whose rows the applied selection keeps.
    /// </summary>
    BitSet AppliedVocabSelection();
}
