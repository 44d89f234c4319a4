/*
 * Persists a window's location and size, plus one optional string attribute, as a child element of
 * a parent XML element; the child's name can be changed.
 */
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using System.Xml.Linq;

internal sealed class WindowLayoutSettings2
{
    private LocationAndSize _locationAndSize = null!;
    private string _rootElementName = ResourceStrings.GetString(548583791);
    private string _provider = string.Empty;

    public WindowLayoutSettings2()
    {
        ResetLocationAndSize();
    }

    public string GetElementName()
    {
        return _rootElementName;
    }

    public void SetElementName(string name)
    {
        _rootElementName = name;
    }

    public LocationAndSize GetLocationAndSize()
    {
        return _locationAndSize;
    }

    private void SetLocationAndSize(LocationAndSize value)
    {
        _locationAndSize = value;
    }

    public string GetAttributeValue()
    {
        return _provider;
    }

    public void SetAttributeValue(string provider)
    {
        _provider = provider;
    }

    public void ResetLocationAndSize()
    {
        SetLocationAndSize(new LocationAndSize(ResourceStrings.GetString(548583709), 600, 500));
    }

    public void Load(XElement parent)
    {
        // If the parent has no child with this name, nothing changes and the defaults stay. If it
        // has several, XElement.Element reads the first.
        var element = parent.Element(GetElementName());
        if (element != null)
        {
            // Reads into the existing LocationAndSize object rather than replacing it.
            GetLocationAndSize().Read(element);
            SetAttributeValue(XmlUtil.GetXAttributeValue(element, ResourceStrings.GetString(548583740), true, false));
        }
    }

    public void Save(XElement parent)
    {
        var element = new XElement(GetElementName());
        // Save always appends a new element, so saving twice into the same parent leaves two
        // copies. The attribute is written only when it is non-empty.
        parent.Add(element);

        GetLocationAndSize().Save(element);
        XmlUtil.AddStringAttributeIfNotEmpty(element, ResourceStrings.GetString(548583740), GetAttributeValue(), false);
    }
}
