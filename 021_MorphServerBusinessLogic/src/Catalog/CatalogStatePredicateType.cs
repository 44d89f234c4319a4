/*
 * Catalog state comparison operators, each positive one paired with its negation.
 */
namespace Morph.Server.BusinessLogic.Catalog;

public enum CatalogStatePredicateType
{
    Equals,
    NotEquals,
    Contains,
    NotContains,
    StartsWith,
    DoesNotStartWith
}
