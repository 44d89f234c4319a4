/*
 * Holds a window's location and size, title and maximized flag, and reads or writes them as one
 * child of a given XML element. The child's name comes from a resource string unless a non-empty
 * name is passed in. Load leaves current values as they are when that child is missing, and Save
 * appends a new child on each call.
 */
using System.Xml.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

#nullable enable

internal sealed class WindowSettings3
{
    public WindowSettings3(string? elementName = null)
    {
        if (!string.IsNullOrEmpty(elementName))
        {
            SetElementName(elementName);
        }
        // Location is always set on construction, so it is never null before Load or Save.
        ResetLocation();
    }

    public void Load(XElement xElement)
    {
        // Only the first child with this name is read.
        XElement? current = xElement.Element(GetElementName());
        if (current == null)
        {
            return;
        }

        GetLocation().Read(current);
        SetTitle(XmlUtil.GetXAttributeValue(current, mTitleAttributeName, true, false)!);
        SetMaximized(XmlUtil.GetXElementBoolValue(current, mMaximizedElementName, false));
    }

    public void Save(XElement xElement)
    {
        var current = new XElement(GetElementName());
        // An existing child with the same name is not removed, so saving twice into one element
        // leaves two children.
        xElement.Add(current);

        GetLocation().Save(current);
        // An empty title writes no attribute.
        current.AddStringAttributeIfNotEmpty(mTitleAttributeName, GetTitle(), false);
        // The maximized flag is written as a child element, not as an attribute.
        current.Add(new XElement(mMaximizedElementName, GetMaximized()));
    }

    public string GetElementName() { return mElementName; }
    public void SetElementName(string value) { mElementName = value; }

    public LocationAndSize GetLocation() { return mLocation; }
    private void SetLocation(LocationAndSize value) { mLocation = value; }

    public string GetTitle() { return mTitle; }
    public void SetTitle(string value) { mTitle = value; }

    public bool GetMaximized() { return mMaximized; }
    public void SetMaximized(bool value) { mMaximized = value; }


    public void ResetLocation()
    {
        // Each reset replaces the location object instead of changing the old one.
        SetLocation(new LocationAndSize(600, 400));
    }

    private string mElementName = ResourceStrings.ResolveString(548582934);
    private LocationAndSize mLocation = null!;
    private string mTitle = string.Empty;
    private bool mMaximized;
    private readonly string mTitleAttributeName = ResourceStrings.ResolveString(548582968);
    private readonly string mMaximizedElementName = ResourceStrings.ResolveString(548582878);
}
