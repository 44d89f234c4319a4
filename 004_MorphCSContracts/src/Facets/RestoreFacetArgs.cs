/*
 * Carries the field proxy that saved states use to rebuild a facet.
 */
namespace Morph.CSContracts.Facets;

public class RestoreFacetArgs
{
    public IFacetFieldProxy BackingField;

    public RestoreFacetArgs()
    {
    }
}
