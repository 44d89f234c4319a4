/*
 * Holds four fixed labels as compile-time constants: two for item types and two for connector
 * types.
 */
namespace Morph.CSContracts.Catalog;

public static class CatalogItemLabels
{
	public const string ItemTypeStatic = "Static";

	public const string ItemTypeComputed = "Computed";

	public const string ConnectorTypeServerLink = "Server link";

	public const string ConnectorTypeConnector = "Connector";
}
