/*
 * Declares a filter's name, value, multiple-values flag and separator, all read-write.
 */
namespace Morph.CSContracts.Catalog.Results;

public interface IAssetFilter
{
	string Name { get; set; }

	string Value { get; set; }

	bool MultipleValues { get; set; }

	string Separator { get; set; }
}
