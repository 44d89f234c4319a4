using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Util;
using Morph.CSContracts.WpfWrapper;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Info about another catalog item that is a related item (such as a database connection
/// that our query = us, uses)
/// </summary>
public class CatalogRelatedItemInfo : IWpfBoundModel
{
    public CatalogRelatedItemInfo()
    {
    }

    #region properties

    private Guid _id;
    /// <summary>
    /// The unique identifier in our catalog
    /// </summary>
    public Guid Id
    {
        get { return _id; }
        set { _id = value; }
    }

    /// <summary>
    /// Name, IconName and Description start as null here, unlike the empty-string defaults on
    /// CatalogItem.
    /// </summary>
    private string _name;
    /// <summary>
    /// The name of the file on our server.  For running on client don't really get used.
    /// </summary>
    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    private string _iconName;
    public string IconName
    {
        get { return _iconName; }
        set { _iconName = value; }
    }

    private string _description;
    public string Description
    {
        get { return _description; }
        set { _description = value; }
    }

    private readonly WpfExtensionData _wpfExtensionData = new();
    public WpfExtensionData WpfExtensionData
    {
        get { return _wpfExtensionData; }
    }

    /// <summary>
    /// What is the result of this catalog item.  Loading before dataset flag for backward
    /// compat with server files based on dataset flag only.
    /// </summary>
    private CatalogResultType? _resultType;
    public CatalogResultType? ResultType
    {
        get { return _resultType; }
        set { _resultType = value; }
    }

    #endregion

    #region serialization

    /// <summary>
    /// Loads our data from the given XML
    /// </summary>
    public static List<CatalogRelatedItemInfo> Read(XElement element)
    {
        if (element != null)
        {
            // Only direct child elements with the related-item name are read; any other children
            // are ignored. A null element gives an empty list.
            return element.Elements(CatalogXmlConstants.CatalogItemRelatedItemElementName).Select(ReadItem).ToList();
        }

        return new List<CatalogRelatedItemInfo>();
    }

    /// <summary>
    /// Writes these properties out to their XML definition
    /// </summary>
    public static XElement Save(List<CatalogRelatedItemInfo> relatedItems, string name)
    {
        XElement element = new XElement(name);
        // A null list still writes the container element, just with no children.
        foreach (var relatedItem in relatedItems ?? new List<CatalogRelatedItemInfo>())
        {
            element.Add(Save(relatedItem));
        }

        return element;
    }

    private static XElement Save(CatalogRelatedItemInfo relatedItem)
    {
        XElement element = new XElement(CatalogXmlConstants.CatalogItemRelatedItemElementName,
                XmlUtil.CreateAttribute(CatalogXmlConstants.CatalogItemRelatedItemIdAttributeName, relatedItem.Id),
                XmlUtil.CreateAttribute(CatalogXmlConstants.CatalogItemIconAttributeName, relatedItem.IconName),
                XmlUtil.CreateAttribute(CatalogXmlConstants.CatalogItemDescriptionAttributeName, relatedItem.Description),
                XmlUtil.CreateAttribute(CatalogXmlConstants.CatalogItemNameAttributeName, relatedItem.Name)
        );

        // Set only if the result type is known
        if (relatedItem.ResultType != null)
        {
            // A null ResultType writes no attribute. On read, the missing attribute falls back to
            // ComputedDataset, so null does not round-trip.
            element.AddEnumAttributeIfNotDefault(CatalogXmlConstants.CatalogItemResultTypeAttributeName, relatedItem.ResultType);
        }

        return element;
    }

    /// <summary>
    /// Returns the CatalogItem that was loaded from the given element
    /// or null if not loaded properly
    /// </summary>
    private static CatalogRelatedItemInfo ReadItem(XElement element)
    {
        // Every attribute is read independently. Missing attributes fall back to the helper
        // defaults, and ResultType falls back to ComputedDataset.
        return new CatalogRelatedItemInfo
        {
            Id = element.GetXAttributeGuidValue(CatalogXmlConstants.CatalogItemRelatedItemIdAttributeName),
            IconName = element.GetXAttributeValue(CatalogXmlConstants.CatalogItemIconAttributeName),
            Description = element.GetXAttributeValue(CatalogXmlConstants.CatalogItemDescriptionAttributeName),
            ResultType = element.GetXAttributeEnumValue(CatalogXmlConstants.CatalogItemResultTypeAttributeName, CatalogResultType.ComputedDataset),
            Name = element.GetXAttributeValue(CatalogXmlConstants.CatalogItemNameAttributeName)
        };
    }

    #endregion

    /// <summary>
    /// Constructs us from the given item
    /// </summary>
    public static CatalogRelatedItemInfo ForItem(CatalogItem item)
    {
        // Copies only the identity and display fields at call time. Later changes to the item are
        // not reflected here.
        return new CatalogRelatedItemInfo
        {
            IconName = item.IconName,
            Id = item.Id,
            Name = item.Name,
            Description = item.Description,
            ResultType = item.ResultType
        };
    }
}
