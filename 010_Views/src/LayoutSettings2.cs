/*
 * Holds one window's stored layout: its bounds, pin state, title and column indexes, under an XML
 * element name that callers may override. The constructor applies the optional name and then
 * resets the bounds and columns. Load reads a child element of the given parent and leaves current
 * values when that child is missing. Save appends a new child holding the same values.
 */
using System.Xml.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

/// <summary>
/// Stored layout of a window: bounds, pin state, title and column indexes.
/// </summary>
internal sealed class LayoutSettings2
{
    private LocationAndSize windowBounds;
    private bool isPinned;
    private string elementName = ResourceStrings.ResolveString(548582862);
    private string title = string.Empty;
    private IntListConfiguration columnIndexes = new IntListConfiguration(ResourceStrings.ResolveString(548581893));

    public LayoutSettings2(string elementName = null)
    {
        if (!string.IsNullOrEmpty(elementName))
        {
            SetElementName(elementName);
        }
        // Field initializers have already run by now, so the column list exists for
        // ResetToDefaults to clear.
        ResetToDefaults();
    }

    public string GetElementName()
    {
        return this.elementName;
    }

    public void SetElementName(string elementName)
    {
        this.elementName = elementName;
    }

    public LocationAndSize GetWindowBounds()
    {
        return this.windowBounds;
    }

    private void SetWindowBounds(LocationAndSize windowBounds)
    {
        this.windowBounds = windowBounds;
    }

    public bool GetIsPinned()
    {
        return this.isPinned;
    }

    public void SetIsPinned(bool isPinned)
    {
        this.isPinned = isPinned;
    }

    public string GetTitle()
    {
        return this.title;
    }

    public void SetTitle(string title)
    {
        this.title = title;
    }

    public IntListConfiguration GetColumnIndexes()
    {
        return this.columnIndexes;
    }

    public void SetColumnIndexes(IntListConfiguration columnIndexes)
    {
        this.columnIndexes = columnIndexes;
    }

    public void ResetToDefaults()
    {
        // Creates a new 600 by 600 bounds object and empties the column list, but leaves the pin
        // state and title unchanged.
        SetWindowBounds(new LocationAndSize(600, 600));
        GetColumnIndexes().Clear();
    }

    public void Load(XElement parent)
    {
        // If no child has this name, every value keeps what it held before.
        XElement element = parent.Element(GetElementName());
        if (element != null)
        {
            // Reads into the existing bounds object in place rather than replacing it.
            GetWindowBounds().Read(element);
            SetIsPinned(XmlUtil.GetXElementBoolValue(element, ResourceStrings.ResolveString(548583363), false));
            SetTitle(XmlUtil.GetXAttributeValue(element, ResourceStrings.ResolveString(548582968), true, false));
            GetColumnIndexes().Read(element);
        }
    }

    public void Save(XElement parent)
    {
        XElement element = new XElement(GetElementName());
        // Each call appends a new element, so saving twice into one parent produces two elements
        // with the same name.
        parent.Add(element);
        GetWindowBounds().Save(element);
        element.Add(new XElement(ResourceStrings.ResolveString(548583363), GetIsPinned()));
        // An empty title writes no attribute at all.
        XmlUtil.AddStringAttributeIfNotEmpty(element, ResourceStrings.ResolveString(548582968), GetTitle(), false);
        GetColumnIndexes().Save(element);
    }
}
