/*
 * Kinds of catalog search tokens: free text, a property-includes match or a property-equals match.
 */
namespace Morph.Server.BusinessLogic.Catalog;

public enum CatalogSearchTokenKind
{
    Freetext,
    PropertyIncludes,
    PropertyEquals
}
