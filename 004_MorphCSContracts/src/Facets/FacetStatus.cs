/*
 * Reports whether a facet is ready, updating or invalid.
 */
namespace Morph.CSContracts.Facets
{
    public enum FacetStatus
    {
        Ready,

        Updating,

        Invalid
    }
}
