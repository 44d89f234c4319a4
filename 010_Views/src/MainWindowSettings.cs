/*
 * Holds one window's location, size and mode, and reads or writes them as a single XML child
 * element whose name is the section name. The name is "ViewWindow" unless the constructor gets a
 * non-empty one. Load does nothing when that element is missing.
 */
using System.Xml.Linq;
using Morph;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

internal sealed class MainWindowSettings
{
    #region Properties

    private LocationAndSize _locationAndSize;
    private CapabilitiesSystemsMode _mode;
    private string ConfigElementName { get; set; } = "ViewWindow";

    #endregion

    #region Constructors

    /// <summary>
    /// A null or empty argument keeps the default section name; the location always starts from
    /// ResetLocation's values.
    /// </summary>
    public MainWindowSettings (string input = null) {
        if (!string.IsNullOrEmpty(input)) {
            SetSectionName(input);
        }

        ResetLocation();
    }

    public string GetSectionName () {
        return ConfigElementName;
    }

    public void SetSectionName (string input) {
        ConfigElementName = input;
    }

    public LocationAndSize GetLocation () {
        return _locationAndSize;
    }

    private void SetLocation (LocationAndSize input) {
        _locationAndSize = input;
    }

    #endregion

    #region Public Functions

    public CapabilitiesSystemsMode GetMode () {
        return _mode;
    }

    public void SetMode (CapabilitiesSystemsMode input) {
        _mode = input;
    }

    public void ResetLocation () {
        // Passes 900 and 642 as the starting LocationAndSize values.
        SetLocation(new(900, 642));
    }

    #endregion

    #region Reading/Saving From/To Configuration

    public void Load (XElement input) {
        var element = input.Element(GetSectionName());
        if (element is null) {
            return;
        }

        // Reads into the existing LocationAndSize object rather than replacing it.
        GetLocation().Read(element);
        // Capabilities is passed as the fallback for a missing Mode.
        SetMode(XmlUtil.GetXElementEnumValue(element, "Mode", CapabilitiesSystemsMode.Capabilities));
    }

    public void Save (XElement input) {
        var element = new XElement(GetSectionName());
        // Each call appends a new element, so saving twice into the same parent leaves two
        // sections with the same name.
        input.Add(element);
        // Size and position
        GetLocation().Save(element);
        element.Add(new XElement("Mode", GetMode()));
    }

    #endregion
}
