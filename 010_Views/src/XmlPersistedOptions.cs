using System.Xml.Linq;

using Morph.CSContracts.Util;

/// <summary>
/// Trivial class for keeping track of an enabled flag and its settings.
/// </summary>
internal sealed class XmlPersistedOptions
{
    /// <summary>
    /// Default element name, used when the constructor gets a null or empty name.
    /// </summary>
    private string name     = "BlindScroll";

    private bool enabled    = true;
    private ListSetting condition = new ListSetting("Settings");

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name"></param>
    public XmlPersistedOptions(string name = null)
    {
        if (!string.IsNullOrEmpty(name))
            SetName(name);
    }

    #region Accessors

    /// <summary>
    /// The XML element node name.
    /// </summary>
    public string GetName() => name;

    public void SetName(string value) => name = value;

    /// <summary>
    /// Specifies if the option is enabled.
    /// </summary>
    public bool GetEnabled() => enabled;

    public void SetEnabled(bool value) => enabled = value;

    /// <summary>
    /// Whether the feed of this option is downloaded: while the option is enabled.
    /// </summary>
    public bool ShouldDownloadFeed() => GetEnabled();

    /// <summary>
    /// The settings attached to the option.
    /// </summary>
    public ListSetting GetChildOptions() => condition;

    public void SetChildOptions(ListSetting value) => condition = value;

    #endregion

    #region Serialization Methods

    /// <summary>
    /// Generates an XML element from this object.
    /// </summary>
    /// <param name="xparent">The XML parent element</param>
    public void WriteXml(XElement xparent)
    {
        // Each option writes its own child element named by GetName, holding the enabled flag and
        // the list settings.
        XElement xblindScrollOptions = new XElement(GetName());
        xparent.Add(xblindScrollOptions);

        // BoundariesEnabled
        xblindScrollOptions.Add(new XElement("BoundariesEnabled", GetEnabled()));

        // BoundariesCondition
        GetChildOptions().Save(xblindScrollOptions);
    }

    /// <summary>
    /// Initializes the object using an XML element
    /// </summary>
    /// <param name="xparent">The XML parent element</param>
    public void ReadXml(XElement xparent)
    {
        // Falls back to the parent itself when the named child is missing, so options stored
        // directly in the parent still load.
        XElement xblindScrollOptions = xparent.Element(GetName());
        if (xblindScrollOptions == null)
            xblindScrollOptions = xparent;

        // BoundariesEnabled
        SetEnabled(XmlUtil.GetXElementBoolValue(xblindScrollOptions, "BoundariesEnabled", true));

        // BoundariesCondition
        GetChildOptions().Load(xblindScrollOptions);
    }

    #endregion
}
