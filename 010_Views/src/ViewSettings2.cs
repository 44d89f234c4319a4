/*
 * Holds a view's location, size and a list of integers, and reads or writes them as one XML child
 * element named by the section name. The name is "Log" unless the constructor gets a non-empty
 * one. The integer list starts as an IntListConfiguration built with "Col", and it is written into
 * the same element as the location.
 */
using System.Xml.Linq;
using Morph.CSContracts.Configuration;

internal sealed class ViewSettings2
{
    #region Properties

    private LocationAndSize _locationAndSize;
    private string ConfigElementName { get; set; } = "Log";

    private IntListConfiguration IntListConfiguration { get; set; } = new("Col");

    #endregion

    #region Constructors

    /// <summary>
    /// A null or empty argument keeps "Log"; the location always starts from ResetLocation's
    /// values.
    /// </summary>
    public ViewSettings2 (string input = null) {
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

    public IntListConfiguration GetIntList () {
        return IntListConfiguration;
    }

    public void SetIntList (IntListConfiguration input) {
        // Replaces the list object itself, so later Load and Save calls use the new one.
        IntListConfiguration = input;
    }

    public void ResetLocation () {
        // Passes 800 and 400 as the starting LocationAndSize values.
        SetLocation(new(800, 400));
    }

    #endregion

    #region Reading/Saving From/To Configuration

    /// <summary>
    /// A missing section leaves the current values unchanged.
    /// </summary>
    public void Load (XElement input) {
        var element = input.Element(GetSectionName());
        if (element is null) {
            return;
        }

        // Both parts read into their existing objects from the same element.
        GetLocation().Read(element);
        GetIntList().Read(element);
    }

    public void Save (XElement input) {
        var element = new XElement(GetSectionName());
        // Each call appends a new element, so saving twice into the same parent leaves two
        // sections with the same name.
        input.Add(element);
        // Size and position
        GetLocation().Save(element);
        GetIntList().Save(element);
    }

    #endregion
}
