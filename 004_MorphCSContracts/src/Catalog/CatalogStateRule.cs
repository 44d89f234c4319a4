/*
 * Pairs a predicate type and its value text with the key of the meaning that rule selects.
 */
namespace Morph.CSContracts.Catalog
{
    public class CatalogStateRule
    {
        public CatalogStateRule() { }

        public CatalogStatePredicateType Predicate { get; set; }
        public string Value { get; set; }
        public string MeaningKey { get; set; }
    }
}
