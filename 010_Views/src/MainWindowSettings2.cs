/*
 * Keeps a window layout and one extra string and moves them to and from a named child of a given
 * XML element. The element name defaults to a resource string unless the constructor gets a
 * non-empty one, and the layout starts at 800 by 600.
 */
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using System.Xml.Linq;

internal sealed class MainWindowSettings2
{
    private LocationAndSize _layout;
    private string _elementName = ResourceStrings.GetString(548583714);
    private string _attributeValue = string.Empty;

    public MainWindowSettings2(string elementName = null)
    {
        if (!string.IsNullOrEmpty(elementName))
        {
            SetElementName(elementName);
        }
        ResetLayout();
    }

    public string GetElementName()
    {
        return _elementName;
    }

    public void SetElementName(string elementName)
    {
        _elementName = elementName;
    }

    public LocationAndSize GetLayout()
    {
        return _layout;
    }

    private void SetLayout(LocationAndSize layout)
    {
        _layout = layout;
    }

    public string GetAttributeValue()
    {
        return _attributeValue;
    }

    public void SetAttributeValue(string attributeValue)
    {
        _attributeValue = attributeValue;
    }

    public void ResetLayout()
    {
        SetLayout(new LocationAndSize(800, 600));
    }

    public void Load(XElement parent)
    {
        XElement element = parent.Element(GetElementName());
        if (element != null)
        {
            // Reads into the existing layout object, so a missing element leaves the layout and
            // the string exactly as ResetLayout or earlier calls left them.
            GetLayout().Read(element);
            SetAttributeValue(XmlUtil.GetXAttributeValue(element, ResourceStrings.GetString(548583740), true, false));
        }
    }

    public void Save(XElement parent)
    {
        // Each call appends a new child, so saving twice into one parent leaves two elements with
        // the same name.
        var element = new XElement(GetElementName());
        parent.Add(element);
        GetLayout().Save(element);
        XmlUtil.AddStringAttributeIfNotEmpty(element, ResourceStrings.GetString(548583740), GetAttributeValue(), false);
    }
}
