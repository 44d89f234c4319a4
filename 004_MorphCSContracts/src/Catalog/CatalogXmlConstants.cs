namespace Morph.CSContracts.Catalog;

/// <summary>
/// Element and attribute names of the catalog item XML: the item's configuration element and the
/// related items, whose attributes carry the same names as the item's own.
/// </summary>
public static class CatalogXmlConstants
{
    public const string ItemWithPartitionConfigurationElementName = ItemWithPartitionConfiguration.XmlItemName;

    public const string CatalogItemRelatedItemElementName = "RelatedItem";
    public const string CatalogItemRelatedItemIdAttributeName = "id";
    public const string CatalogItemNameAttributeName = "name";
    public const string CatalogItemIconAttributeName = "icon";
    public const string CatalogItemDescriptionAttributeName = "description";
    public const string CatalogItemResultTypeAttributeName = "resultType";
}
