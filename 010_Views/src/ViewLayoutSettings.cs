using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Describes how user interface elements are stored to persistent storage.
/// </summary>
internal sealed class ViewLayoutSettings
{
    /// <summary>
    /// Name of the XML element that holds this layout under the plugins node.
    /// </summary>
    private string sectionName = ResourceStrings.GetString(548581558);

    private StorageMode mode;

    private LocationAndSize size;

    private Location location;

    /// <summary>
    /// Starts empty, so Save writes no CustomProperties element until children are set.
    /// </summary>
    private XElement[] customProperties = { };

    public string GetSectionName()
    {
        return sectionName;
    }

    public void SetSectionName(string value)
    {
        sectionName = value;
    }

    public StorageMode GetMode()
    {
        return mode;
    }

    public void SetMode(StorageMode value)
    {
        mode = value;
    }

    public LocationAndSize GetSize()
    {
        return size;
    }

    private void SetSize(LocationAndSize value)
    {
        size = value;
    }

    public Location GetLocation()
    {
        return location;
    }

    private void SetLocation(Location value)
    {
        location = value;
    }

    public XElement[] GetChildren()
    {
        return customProperties;
    }

    public void SetChildren(XElement[] value)
    {
        customProperties = value;
    }

    /// <summary>
    /// Reset the object to its initial state.
    /// </summary>
    public void ResetDefaults()
    {
        // Fallback window size of 700 by 550. Load and Save call Read and Save on these objects,
        // so ResetDefaults must run first to avoid a null reference.
        SetSize(new LocationAndSize("Location", 700, 550));

        SetLocation(new Location("ExplorerLocation"));
    }

    /// <summary>
    /// Restores the object from a node in the configuration file.
    /// </summary>
    /// <param name="pluginsNode"></param>
    public void Load(XElement pluginsNode)
    {
        // locate this plugin's persistence data node.
        XElement rootNode = pluginsNode.Element(GetSectionName());
        // If the section is missing, all current values are kept unchanged.
        if (rootNode != null)
        {
            // restore user interface components
            SetMode(rootNode.GetXElementEnumValue("SidebarIndex", StorageMode.Locations));
            GetSize().Read(rootNode);
            GetLocation().Read(rootNode);

            XElement customNode = rootNode.Element("CustomProperties");
            XElement[] children = customNode?.Elements().ToArray();
            // A missing CustomProperties element gives an empty array rather than null, so later
            // callers can iterate without a check.
            if (children == null) children = new XElement[] { };
            SetChildren(children);
        }
    }

    /// <summary>
    /// Saves this object to a node in the configuration file.
    /// </summary>
    /// <param name="pluginsNode"></param>
    public void Save(XElement pluginsNode)
    {
        // Adds a new section every time it is called. Saving twice into the same node produces
        // duplicate sections.
        XElement rootNode = new XElement(GetSectionName());

        rootNode.Add(new XElement("SidebarIndex", GetMode()));
        GetSize().Save(rootNode);
        GetLocation().Save(rootNode);

        XElement[] children = GetChildren();
        // The CustomProperties element is written only when there are children, which matches Load
        // treating a missing element as empty.
        if (children != null && ArrayHelpers.HasElements(children))
        {
            XElement customNode = new XElement("CustomProperties");
            foreach (XElement customProperty in GetChildren())
            {
                // Elements that already have a parent are copied by XElement.Add, so the stored
                // array is not moved.
                customNode.Add(customProperty);
            }
            rootNode.Add(customNode);
        }

        pluginsNode.Add(rootNode);
    }
}
