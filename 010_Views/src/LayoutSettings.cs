using System.Xml.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

/// <summary>
/// The saved layout of a tool window (the find actions window): its location and size, the widths of its list
/// columns, two sizes kept as text (the caption and note slots: the conditions area height and the modules area
/// width) and two flags (pinned: advanced mode; locked: search in all modules). Read and written as a child
/// element of the desktop configuration.
/// </summary>
internal sealed class LayoutSettings
{
    private readonly string elementName;
    private readonly LocationAndSize location = new LocationAndSize(800, 600);
    private readonly IntListConfiguration intList = new IntListConfiguration("ColumnWidths");
    private string caption = string.Empty;
    private string note = string.Empty;
    private bool isPinned;
    private bool isLocked;

    public LayoutSettings(string elementName)
    {
        this.elementName = elementName;
    }

    public string GetElementName() => elementName;

    public LocationAndSize GetLocation() => location;

    public IntListConfiguration GetIntList() => intList;

    public string GetCaption() => caption;

    public void SetCaption(string value) => caption = value ?? string.Empty;

    public string GetNote() => note;

    public void SetNote(string value) => note = value ?? string.Empty;

    public bool GetIsPinned() => isPinned;

    public void SetIsPinned(bool value) => isPinned = value;

    public bool GetIsLocked() => isLocked;

    public void SetIsLocked(bool value) => isLocked = value;

    /// <summary>
    /// Nothing changes when the child element is absent, so a first run keeps the defaults.
    /// </summary>
    public void LoadFromXml(XElement parent)
    {
        XElement element = parent.Element(GetElementName());
        if (element == null)
            return;
        GetLocation().Read(element);
        GetIntList().Read(element);
        SetCaption(XmlUtil.GetXElementValue(element, "Caption", string.Empty));
        SetNote(XmlUtil.GetXElementValue(element, "Note", string.Empty));
        SetIsPinned(XmlUtil.GetXElementBoolValue(element, "IsPinned", false));
        SetIsLocked(XmlUtil.GetXElementBoolValue(element, "IsLocked", false));
    }

    public void SaveToXml(XElement parent)
    {
        XElement element = new XElement(GetElementName());
        parent.Add(element);
        GetLocation().Save(element);
        GetIntList().Save(element);
        element.Add(new XElement("Caption", GetCaption()), new XElement("Note", GetNote()),
            new XElement("IsPinned", GetIsPinned()), new XElement("IsLocked", GetIsLocked()));
    }
}
