/*
 * Holds three view settings and saves them as children of one XML element. The element's name
 * defaults to a resource string and can be replaced through the constructor or LoadXName. LoadXml
 * and WriteXml must use the same name for the settings to round-trip.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;

/// <summary>
/// Holds view settings that are saved to and loaded from XML.
/// </summary>
internal sealed class DisplaySettings
{
    private bool _areDistinct = true;
    private string _xName = ResourceStrings.ResolveString(548583325);

    #region Constructors
    public DisplaySettings(string xName = null)
    {
        // A null or empty name keeps the default element name.
        if (!string.IsNullOrEmpty(xName)) { LoadXName(xName); }
    }
    #endregion
    #region Serialization

    public void LoadXName(string xName)
    {
        _xName = xName;
    }
    public string GetXName()
    {
        return _xName;
    }
    public void LoadXml(XElement xe)
    {
        // When the named element is missing, every property keeps its current value.
        XElement xMyResults = xe.Element(GetXName());
        if (xMyResults != null)
        {
            ResultInitialSelection = XmlUtil.GetXElementEnumValue(xMyResults, "ResultInitialSelection", HomeViewMode.Recent);
            AreDistinct = XmlUtil.GetXElementBoolValue(xMyResults, "AreDistinct", true);
            RetrieveSampleMethod = XmlUtil.GetXElementEnumValue(xMyResults, "RetrieveSampleMethod", DiscoverPanelMode.Learn);
        }
    }
    public void WriteXml(XElement xParent)
    {
        XElement xMyResults = new XElement(GetXName());
        // Each call adds a new element, so writing twice into the same parent leaves two elements
        // with the same name, and LoadXml reads only the first.
        xParent.Add(xMyResults);

        xMyResults.Add(new XElement("ResultInitialSelection", ResultInitialSelection));
        xMyResults.Add(new XElement("AreDistinct", AreDistinct));
        xMyResults.Add(new XElement("RetrieveSampleMethod", RetrieveSampleMethod));
    }
    #endregion

    #region Properties

    /// <summary>
    /// Returns or sets the home view mode.
    /// </summary>
    public HomeViewMode ResultInitialSelection { get; set; }

    /// <summary>
    /// Distinct or not.
    /// </summary>
    public bool AreDistinct
    {
        get => _areDistinct;
        set => _areDistinct = value;
    }
    /// <summary>
    /// Returns or sets the discover panel mode.
    /// </summary>
    public DiscoverPanelMode RetrieveSampleMethod { get; set; }

    #endregion
}
