namespace Morph.CSContracts.Catalog;

/// <summary>
/// Describes how the state must be filled
/// </summary>
public enum CatalogStatePredicateType
{
	/// <summary>
	/// Comparison applied when filling a state; each positive predicate has a negated partner.
	/// </summary>
	Equals = 0,
	NotEquals = 1,
	Contains = 2,
	NotContains = 3,
	StartsWith = 4,
	DoesNotStartWith = 5,
	// A predicate another version of the catalog client could not read.
	Unknown = 6,
}
