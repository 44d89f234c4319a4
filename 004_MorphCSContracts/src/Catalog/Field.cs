/*
 * Describes one named field: a description, an optional flag, a data role and a data type. Read
 * and Save map these five properties to and from XML attributes through XmlUtil, using the same
 * attribute names both ways, so an element written by Save can be read back by Read.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Catalog;

public class Field : IXmlPersistable
{
    private string _fieldName = string.Empty;
    private string _description = string.Empty;
    private bool _isOptional;
    private FieldDataRole _dataRole;
    private FieldDataType _dataType;

    public Field()
    {
    }

    public Field(string fieldName)
    {
        FieldName = fieldName;
    }

    public Field(string fieldName, string description)
    {
        FieldName = fieldName;
        Description = description;
    }

    public string FieldName
    {
        get => _fieldName;
        set => _fieldName = value;
    }

    public string Description
    {
        get => _description;
        set => _description = value;
    }

    public bool IsOptional
    {
        get => _isOptional;
        set => _isOptional = value;
    }

    public FieldDataRole DataRole
    {
        get => _dataRole;
        set => _dataRole = value;
    }

    public FieldDataType DataType
    {
        get => _dataType;
        set => _dataType = value;
    }

    /// <summary>
    /// Overwrites all five properties from the attributes of the given element.
    /// </summary>
    public void Read(XElement data)
    {
        FieldName = XmlUtil.GetXAttributeValue(data, "name", true, false)!;
        Description = XmlUtil.GetXAttributeValue(data, "description", true, false)!;
        // A missing flag or enum attribute falls back to false or Unspecified.
        IsOptional = XmlUtil.GetXAttributeBoolValue(data, "isOptional", false);
        DataRole = XmlUtil.GetXAttributeEnumValue(data, "dataRole", FieldDataRole.Unspecified);
        DataType = XmlUtil.GetXAttributeEnumValue(data, "dataType", FieldDataType.Unspecified);
    }


    /// <summary>
    /// The caller chooses the element name, and the five attribute names are fixed.
    /// </summary>
    public XElement Save(string name)
    {
        var element = new XElement(name,
            XmlUtil.CreateAttribute("name", FieldName),
            XmlUtil.CreateAttribute("description", Description),
            XmlUtil.CreateAttribute("isOptional", IsOptional),
            XmlUtil.CreateAttribute("dataRole", DataRole),
            XmlUtil.CreateAttribute("dataType", DataType)
        );

        return element;
    }
}
