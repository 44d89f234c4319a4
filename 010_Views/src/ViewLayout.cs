using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

/// <summary>
/// View layout settings that round-trip through one child element of a settings root, named by the
/// XML tag.
/// </summary>
internal sealed class ViewLayout
{
    #region private fields
    private string _xmlName = @"AnalysisViewControl";
    private LocationAndSize _bounds;
    private LocationAndSize _defaultBounds;
    private bool _isEnabled = false;
    private EnumCollection<ActionItem> _items = new EnumCollection<ActionItem>();
    #endregion
    #region ctor
    /// <summary>
    /// A null or empty tag keeps the default element name, so two layouts built without a tag read
    /// and write the same element.
    /// </summary>
    public ViewLayout(string? xmlTag = null)
    {
        if (!string.IsNullOrEmpty(xmlTag))
        {
            SetXmlName(xmlTag);
        }

        // Bounds start at 680 by 620, so the layout has a size before any XML is read.
        ResetBounds();
    }
    #endregion

    #region properties

    /// <summary>Gets the name of the XML tag.</summary>
    /// <value>The name of the tag.</value>
    public string GetXmlName() => _xmlName;

    /// <summary>Set the name of the tag.</summary>
    /// <param name="value">The value.</param>
    public void SetXmlName(string value)
    {
        _xmlName = value;
    }

    /// <summary>Gets the size.</summary>
    /// <value>The size.</value>
    public LocationAndSize GetBounds() => _bounds;

    /// <summary>Set the size.</summary>
    /// <param name="value">The value.</param>
    private void SetBounds(LocationAndSize value)
    {
        _bounds = value;
    }

    /// <summary>Gets the default size.</summary>
    /// <value>The default size.</value>
    public LocationAndSize GetDefaultBounds() => _defaultBounds;

    /// <summary>Set the default size.</summary>
    /// <param name="value">The value.</param>
    private void SetDefaultBounds(LocationAndSize value)
    {
        _defaultBounds = value;
    }

    /// <summary>Gets the items to use.</summary>
    /// <value>The items.</value>
    public EnumCollection<ActionItem> GetItems() => _items;

    /// <summary>Set the items to use.</summary>
    /// <param name="value">The value.</param>
    private void SetItems(EnumCollection<ActionItem> value)
    {
        _items = value;
    }

    /// <summary>Gets a value indicating whether the layout is enabled.</summary>
    public bool GetIsEnabled() => _isEnabled;

    ///<summary>Set whether the layout is enabled.</summary>
    public void SetIsEnabled(bool value)
    {
        _isEnabled = value;
    }
    #endregion

    #region methods
    /// <summary>Reset the sizes.</summary>
    public void ResetBounds()
    {
        // Both the current and default bounds get the same 680 by 620 size, which is what a
        // missing element leaves in place.
        SetBounds(new LocationAndSize(680, 620));
        SetDefaultBounds(new LocationAndSize(680, 620));
    }

    /// <summary>Clear state.</summary>
    public void ClearItems()
    {
        // Bounds are left as they are; only the column items and the enabled flag go back to their
        // empty state.
        GetItems().Clear();
        SetIsEnabled(false);
    }
    /// <summary>Read the properties from the XML.</summary>
    /// <param name="root">The XElement.</param>
    public void ReadXml(XElement root)
    {
        // A missing element leaves every setting unchanged rather than resetting it.
        XElement? element = root.Element(GetXmlName());
        if (element != null)
        {
            // Current and default bounds both read from the same element, so they share the
            // attribute names Read uses.
            GetBounds().Read(element);
            GetDefaultBounds().Read(element);
            // The enabled flag is stored under the "ShowGrid" element and defaults to false when
            // absent.
            SetIsEnabled(XmlUtil.GetXElementBoolValue(element, "ShowGrid", false));
            // Without a "Columns" child the existing items are kept, not cleared.
            if (element.Element("Columns") != null)
            {
                GetItems().Read(element.Element("Columns")!);
            }
        }
    }

    /// <summary>Saves the properties to the XML.</summary>
    /// <param name="root">The root.</param>
    public void WriteXml(XElement root)
    {
        // Adds a new element on each call, so writing twice to one root gives two elements with
        // the same name.
        var element = new XElement(GetXmlName());
        root.Add(element);
        GetBounds().Save(element);
        GetDefaultBounds().Save(element);
        // The element names here must match those read in ReadXml for the settings to round-trip.
        element.Add(new XElement("ShowGrid", GetIsEnabled()),
                    GetItems().Save("Columns"));
    }

    ///<summary>Is this item included.</summary>
    public bool ContainsItem(ActionItem item) => GetItems().Contains(item);

    /// <summary>Add the item.</summary>
    public void AddItem(ActionItem item)
    {
        // Keeps the items free of duplicates; adding an item already present does nothing.
        if (!GetItems().Contains(item))
        {
            GetItems().Add(item);
        }
    }
    #endregion
}
