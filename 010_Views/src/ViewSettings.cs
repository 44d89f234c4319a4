/*
 * Keeps a group of display settings (a flag, a text and a size) and writes them to and reads them
 * from a child element whose name can be changed. The accessor names differ from the stored XML
 * names: GetShowLabels maps to "ShowFavorites", GetLabelText to "Filter" and GetIconSize to
 * "TemplateObjectViewType".
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;

internal sealed class ViewSettings
{
    /// <summary>
    /// Holds the enum's default value until it is set or loaded.
    /// </summary>
    private FontSizeSetting layout;

    private string nodeName = "TemplateDisplaySettings";

    private bool showFavorites = true;

    private string filter = "";

    public ViewSettings()
        : base()
    {
    }

    public string GetGroupElementName()
    {
        return this.nodeName;
    }

    public void SetGroupElementName(string b)
    {
        this.nodeName = b;
    }

    public bool GetShowLabels()
    {
        return this.showFavorites;
    }

    public void SetShowLabels(bool b)
    {
        this.showFavorites = b;
    }

    public string GetLabelText()
    {
        return this.filter;
    }

    public void SetLabelText(string b)
    {
        this.filter = b;
    }

    public FontSizeSetting GetIconSize()
    {
        return this.layout;
    }

    public void SetIconSize(FontSizeSetting b)
    {
        this.layout = b;
    }

    /// <summary>
    /// A missing group element leaves all values unchanged. A missing flag or text child falls back
    /// to the current value, but a missing size falls back to Small rather than the current size.
    /// </summary>
    public void LoadFromXml(XElement b)
    {
        var d = b.Element(this.GetGroupElementName());
        if (d != null)
        {
            this.SetShowLabels(XmlUtil.GetXElementBoolValue(d, "ShowFavorites", this.GetShowLabels()));
            this.SetLabelText(XmlUtil.GetXElementValue(d, "Filter", this.GetLabelText()));
            this.SetIconSize(XmlUtil.GetXElementEnumValue<FontSizeSetting>(d, "TemplateObjectViewType", FontSizeSetting.Small));
        }
    }

    /// <summary>
    /// A new group element is appended on every call, so saving twice into the same parent produces
    /// two groups.
    /// </summary>
    public void SaveToXml(XElement b)
    {
        var d = new XElement(this.GetGroupElementName());
        d.Add(new object[]
        {
            new XElement("ShowFavorites", this.GetShowLabels()), new XElement("Filter", this.GetLabelText()), new XElement("TemplateObjectViewType", this.GetIconSize())
        });
        b.Add(d);
    }
}
