/*
 * Keeps a window's location and size plus a list of integer settings, and reads or writes both
 * under one named child element of a configuration XML root. The element name defaults to
 * AnalysisModuleConfig and the location to 950 by 600, and ResetLocation restores that size.
 */
using System.Xml.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

/// <summary>
/// Contains settings that are loaded/saved
/// to configuration file.
/// </summary>
internal sealed class WindowSettings
{
    private string moduleConfigsElementName = "AnalysisModuleConfig";
    private LocationAndSize _windowConfig;
    private IntListConfiguration _searchWindowPositionConfig = new IntListConfiguration("searchWindowPositionConfig");

    public WindowSettings(string configElementName = null)
    {
        // A null or empty name keeps the default element name.
        if (!string.IsNullOrEmpty(configElementName))
            SetConfigName(configElementName);

        ResetLocation();
    }
    public string GetConfigName() { return moduleConfigsElementName; }
    public void SetConfigName( string moduleConfigsElementName ) { this.moduleConfigsElementName = moduleConfigsElementName; }
    public LocationAndSize GetLocation() { return _windowConfig; }
    private void SetLocation( LocationAndSize windowConfig ) { this._windowConfig = windowConfig; }
    public IntListConfiguration GetIntListConfig() { return _searchWindowPositionConfig; }
    public void SetIntListConfig( IntListConfiguration searchWindowPositionConfig ) { this._searchWindowPositionConfig = searchWindowPositionConfig; }

    public void ResetLocation()
    {
        SetLocation(new LocationAndSize(950, 600));
    }
    //***************************************************************
    //                           LOAD
    //***************************************************************
    public void LoadFromXml(XElement root)
    {
        var _el = root.Element(GetConfigName());
        // Without a matching element nothing is read, so the current values remain; right after
        // construction those are the defaults.
        if (_el != null)
        {
            // Values are read into the objects already held; no new instances are created here.
            GetLocation().Read(_el);
            GetIntListConfig().Read(_el);
        }
    }
    //***************************************************************
    //                           SAVE
    //***************************************************************
    public void SaveToXml(XElement root)
    {
        // A new element is appended on every call, so saving twice into one root leaves two
        // elements, and LoadFromXml reads only the first.
        var _module = new XElement(GetConfigName());
        root.Add(_module);
        GetLocation().Save(_module);
        GetIntListConfig().Save(_module);
    }
}
