/*
 * Keeps one window's placement and state plus four folder strings, and reads or writes them as a
 * child element named by elementName, "Main" by default. On disk the project folder is stored as
 * "ProjectFileName", config as "FileUri", log as "Parameters" and output as
 * "AlwaysUseCachedDataSets". LoadFromXml and SaveToXml are meant to round-trip through the same
 * element name.
 */
using Morph.CSContracts.Configuration;
using System.Xml.Linq;

sealed class WindowLayoutSettings3
{
    /// <summary>
    /// Set only through ResetLayout; LoadFromXml changes this object in place through Read.
    /// </summary>
    private LocationAndSize location;
    private System.Windows.WindowState windowState;
    private string elementName = "Main";
    private string projectFolder = string.Empty;
    private string configFolder = string.Empty;
    private string logFolder = string.Empty;
    private string outputFolder = string.Empty;
    /// <summary>
    /// A null or empty name keeps "Main"; the layout then starts at 1070 by 600 in the Normal
    /// state.
    /// </summary>
    public WindowLayoutSettings3(string name = null)
    {
        if (!string.IsNullOrEmpty(name))
        {
            SetElementName(name);
        }
        ResetLayout();
    }
    public string GetElementName()
    {
        return elementName;
    }
    public void SetElementName(string value)
    {
        elementName = value;
    }
    public Morph.CSContracts.Configuration.LocationAndSize GetLocation()
    {
        return location;
    }
    private void SetLocation(Morph.CSContracts.Configuration.LocationAndSize value)
    {
        location = value;
    }
    public System.Windows.WindowState GetWindowState()
    {
        return windowState;
    }
    public void SetWindowState(System.Windows.WindowState value)
    {
        windowState = value;
    }
    public string GetProjectFolder()
    {
        return projectFolder;
    }
    public void SetProjectFolder(string value)
    {
        projectFolder = value;
    }
    public string GetConfigFolder()
    {
        return configFolder;
    }
    public void SetConfigFolder(string value)
    {
        configFolder = value;
    }
    public string GetLogFolder()
    {
        return logFolder;
    }
    public void SetLogFolder(string value)
    {
        logFolder = value;
    }
    public string GetOutputFolder()
    {
        return outputFolder;
    }
    public void SetOutputFolder(string value)
    {
        outputFolder = value;
    }
    public void ResetLayout()
    {
        SetLocation(new Morph.CSContracts.Configuration.LocationAndSize(1070, 600));
        SetWindowState(System.Windows.WindowState.Normal);
    }
    /// <summary>
    /// Leaves current values unchanged when the element is missing. A missing WindowState reads as
    /// Normal, a saved Minimized state is turned into Normal, and missing folder elements become
    /// empty strings.
    /// </summary>
    public void LoadFromXml(XElement root)
    {
        XElement xelement = root.Element(GetElementName());
        if (xelement != null)
        {
            GetLocation().Read(xelement);
            SetWindowState(Morph.CSContracts.Util.XmlUtil.GetXElementEnumValue<System.Windows.WindowState>(xelement, "WindowState", System.Windows.WindowState.Normal));
            if (GetWindowState() == System.Windows.WindowState.Minimized)
            {
                SetWindowState(System.Windows.WindowState.Normal);
            }
            SetProjectFolder(Morph.CSContracts.Util.XmlUtil.GetXElementValue(xelement, "ProjectFileName", string.Empty));
            SetConfigFolder(Morph.CSContracts.Util.XmlUtil.GetXElementValue(xelement, "FileUri", string.Empty));
            SetLogFolder(Morph.CSContracts.Util.XmlUtil.GetXElementValue(xelement, "Parameters", string.Empty));
            SetOutputFolder(Morph.CSContracts.Util.XmlUtil.GetXElementValue(xelement, "AlwaysUseCachedDataSets", string.Empty));
        }
    }
    /// <summary>
    /// Adds a new child on every call, so saving twice into one root gives duplicates and
    /// LoadFromXml reads only the first. Empty folders are left out and load back as empty strings.
    /// </summary>
    public void SaveToXml(XElement root)
    {
        var xelement = new XElement(GetElementName());
        root.Add(xelement);
        GetLocation().Save(xelement);
        xelement.Add(new XElement("WindowState", GetWindowState()));
        Morph.CSContracts.Util.XmlUtil.AddStringElementIfNotEmpty(xelement, "ProjectFileName", GetProjectFolder());
        Morph.CSContracts.Util.XmlUtil.AddStringElementIfNotEmpty(xelement, "FileUri", GetConfigFolder());
        Morph.CSContracts.Util.XmlUtil.AddStringElementIfNotEmpty(xelement, "Parameters", GetLogFolder());
        Morph.CSContracts.Util.XmlUtil.AddStringElementIfNotEmpty(xelement, "AlwaysUseCachedDataSets", GetOutputFolder());
    }
}
