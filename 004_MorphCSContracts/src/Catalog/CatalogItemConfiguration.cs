using System.Xml.Linq;

using Morph.CSContracts.Util;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Base class for extra configuration of a catalog item
/// </summary>
public abstract class CatalogItemConfiguration
{
    /// <summary>
    /// The default "empty" version of this that indicates there is no config
    /// </summary>
    public static NoCatalogItemConfiguration None
    {
        // A fresh object is returned on each read, so two reads are never reference-equal.
        get { return new(); }
    }

    /// <summary>
    /// Whether this configuration is indicating no partitioning
    /// </summary>
    public static bool IsNone(CatalogItemConfiguration configuration)
    {
        // A null configuration is treated the same as NoCatalogItemConfiguration.
        return configuration == null || configuration is NoCatalogItemConfiguration;
    }

    /// <summary>
    /// Writes these properties out to their XML definition
    /// </summary>
    public abstract XElement Save();

    /// <summary>
    /// Reads our configuration from the given XML
    /// </summary>
    public static CatalogItemConfiguration Read(XElement element)
    {
        // A missing element reads as no configuration, not as an error.
        if (element == null)
        {
            return None;
        }

        if (element.Name == CatalogXmlConstants.ItemWithPartitionConfigurationElementName)
        {
            return ItemWithPartitionConfiguration.Parse(element);
        }

        // Unrecognised element names are wrapped in UnknownCatalogItemConfiguration instead of
        // being reduced to None.
        return new UnknownCatalogItemConfiguration(element);
    }
}
