/*
 * Catalog item configuration that stores a partition name and an optional expected connector type.
 * Save writes them as attributes of a "Partition" element, and the static Parse builds an instance
 * back from such an element.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Catalog;

public class ItemWithPartitionConfiguration : CatalogItemConfiguration
{
    /// <summary>
    /// Represents the name of the XML element for this type.
    /// </summary>
    public const string XmlItemName = "Partition";

    private string? _partitionName;
    private string? _expectedConnectorType;

    public ItemWithPartitionConfiguration()
    {
    }

    public string? PartitionName
    {
        get => _partitionName;
        set => _partitionName = value;
    }

    public string? ExpectedConnectorType
    {
        get => _expectedConnectorType;
        set => _expectedConnectorType = value;
    }


    public override XElement Save()
    {
        var element = new XElement(XmlItemName,
            XmlUtil.CreateAttribute("partition", PartitionName)
        );

        // Null and empty values are both left out, so an empty connector type comes back from
        // Parse as null.
        if (!string.IsNullOrEmpty(ExpectedConnectorType))
        {
            element.Add(XmlUtil.CreateAttribute("expectedConnectorType", ExpectedConnectorType));
        }

        return element;
    }

    public static ItemWithPartitionConfiguration Parse(XElement element)
    {
        // The element name is not checked, and a missing attribute becomes null.
        return new ItemWithPartitionConfiguration
        {
            PartitionName = element.Attribute("partition")?.Value,
            ExpectedConnectorType = element.Attribute("expectedConnectorType")?.Value
        };
    }
}
