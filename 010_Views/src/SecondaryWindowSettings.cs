/*
 * Holds a window's layout and one extra string and writes them to, or reads them from, a child of
 * a given XML element. It behaves like MainWindowSettings2 apart from its default element name and
 * the resource key of the attribute it uses.
 */
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using System.Xml.Linq;

internal sealed class SecondaryWindowSettings
{
    private LocationAndSize _layout;
    private string _elementName = ResourceStrings.GetString(548582439);
    private string _attributeValue = string.Empty;

    public SecondaryWindowSettings(string elementName = null)
    {
        if (!string.IsNullOrEmpty(elementName))
        {
            SetElementName(elementName);
        }
        // Runs after any name override, so every instance starts at 800 by 600 whatever name it is
        // given.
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
        // Without a matching child nothing is read, so the layout and the string keep their
        // current values.
        if (element != null)
        {
            GetLayout().Read(element);
            SetAttributeValue(XmlUtil.GetXAttributeValue(element, ResourceStrings.GetString(548572099), true, false));
        }
    }

    public void Save(XElement parent)
    {
        var element = new XElement(GetElementName());
        // The child is attached to the parent before the layout writes into it, and each call adds
        // a fresh child.
        parent.Add(element);
        GetLayout().Save(element);
        XmlUtil.AddStringAttributeIfNotEmpty(element, ResourceStrings.GetString(548572099), GetAttributeValue(), false);
    }
}
