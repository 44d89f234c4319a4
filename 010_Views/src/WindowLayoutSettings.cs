/*
 * Keeps two window placements and two setting strings under one XML element. That element's name
 * defaults to a resource string and can be overridden at construction. The constructor always
 * resets both placements to defaults. LoadFromXml then overwrites the settings and placements from
 * the child element when present, and SaveToXml appends a fresh child element holding the same
 * parts. The placements are also exposed under several alias members for different readers.
 */
using System.Windows;
using System.Windows.Controls;
internal sealed class WindowLayoutSettings
{
    Morph.CSContracts.Configuration.LocationAndSize? _PrimaryLocation;
    Morph.CSContracts.Configuration.LocationAndSize? _SecondaryLocation;
    /// <summary>
    /// Element and child names come from resource strings; only the element name can be changed,
    /// through the constructor or SetElementName.
    /// </summary>
    string _ElementName = ResourceStrings.ResolveString(548583898);
    string _FirstSetting = ResourceStrings.ResolveString(548583879);
    string _SecondSetting = ResourceStrings.ResolveString(548583933);

    public WindowLayoutSettings(string? elementName = null)
    {
        // A null or empty name keeps the resource default, so passing an empty string is the same
        // as passing nothing.
        if (!string.IsNullOrEmpty(elementName)) SetElementName(elementName);
        // Both placements are non-null from here on, which LoadFromXml and SaveToXml rely on when
        // they call Read and Save without null checks.
        ResetDefaults();
    }

    public string GetElementName() => _ElementName;
    public void SetElementName(string val) => _ElementName = val;
    public string GetFirstSetting() => _FirstSetting;
    public void SetFirstSetting(string val) => _FirstSetting = val;
    public string GetSecondSetting() => _SecondSetting;
    public void SetSecondSetting(string val) => _SecondSetting = val;
    public Morph.CSContracts.Configuration.LocationAndSize? GetPrimaryLocation() => _PrimaryLocation;
    private void SetPrimaryLocation(Morph.CSContracts.Configuration.LocationAndSize? val) => _PrimaryLocation = val;
    public Morph.CSContracts.Configuration.LocationAndSize? GetSecondaryLocation() => _SecondaryLocation;
    private void SetSecondaryLocation(Morph.CSContracts.Configuration.LocationAndSize? val) => _SecondaryLocation = val;

    /// <summary>The primary location under the name the analysis objects panel reads (the chart dialog placement).</summary>
    public Morph.CSContracts.Configuration.LocationAndSize? ChartWindowLocationAndSize => GetPrimaryLocation();

    /// <summary>The secondary location under the name the analysis objects panel reads (the cross table dialog placement).</summary>
    public Morph.CSContracts.Configuration.LocationAndSize? CrossTableWindowLocationAndSize => GetSecondaryLocation();

    /// <summary>The chart dialog placement the catalog browser hands on to new tabs (the primary location).</summary>
    public Morph.CSContracts.Configuration.LocationAndSize? GetSavedLocation() => GetPrimaryLocation();

    /// <summary>The cross table dialog placement the catalog browser hands on to new tabs (the secondary location).</summary>
    public Morph.CSContracts.Configuration.LocationAndSize? GetSavedSize() => GetSecondaryLocation();

    public void ResetDefaults()
    {
        // Each default placement gets a resource-string name and the values 400 and 600.
        // LoadFromXml later fills these same objects through Read rather than replacing them.
        SetPrimaryLocation(new Morph.CSContracts.Configuration.LocationAndSize(ResourceStrings.ResolveString(548583923), 400, 600));
        SetSecondaryLocation(new Morph.CSContracts.Configuration.LocationAndSize(ResourceStrings.ResolveString(548583833), 400, 600));
    }

    public void LoadFromXml(System.Xml.Linq.XElement el)
    {
        var layoutEl = el.Element(GetElementName());
        // A missing element leaves the current settings and placements untouched, for example the
        // defaults set by the constructor.
        if (layoutEl == null) return;

        // Each setting falls back to its current value when its child is absent, so a partial
        // element updates only what it contains.
        SetFirstSetting(Morph.CSContracts.Util.XmlUtil.GetXElementValue(layoutEl, ResourceStrings.ResolveString(548583866), GetFirstSetting())!);
        SetSecondSetting(Morph.CSContracts.Util.XmlUtil.GetXElementValue(layoutEl, ResourceStrings.ResolveString(548583840), GetSecondSetting())!);

        GetPrimaryLocation()!.Read(layoutEl);
        GetSecondaryLocation()!.Read(layoutEl);
    }

    public void SaveToXml(System.Xml.Linq.XElement el)
    {
        var layoutEl = new System.Xml.Linq.XElement(GetElementName());
        // A new element is appended each time rather than merged. Saving twice into the same
        // parent leaves two layout elements, and LoadFromXml reads only the first one Element
        // finds.
        el.Add(layoutEl);

        // Children use the same names LoadFromXml reads, so a saved element loads back into the
        // same settings.
        layoutEl.Add(new System.Xml.Linq.XElement(ResourceStrings.ResolveString(548583866), GetFirstSetting()), new System.Xml.Linq.XElement(ResourceStrings.ResolveString(548583840), this.GetSecondSetting()));

        GetPrimaryLocation()!.Save(layoutEl);
        GetSecondaryLocation()!.Save(layoutEl);
    }
}
