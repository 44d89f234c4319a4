/*
 * Defines three item kinds; Text is value zero, so it is the default.
 */
namespace Morph.CSContracts
{
	public enum CatalogCommandItemDefinitionType
	{
		Text,
		Parameter,
		FirstValue
	}
}
