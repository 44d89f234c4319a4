using System.Xml.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

/// <summary>
/// Stored window location, size and startup mode.
/// </summary>
internal sealed class WindowSettings2
{
  /// <summary>
  /// 
  /// </summary>
  public WindowSettings2(string? cName = null)
  {
    if (!string.IsNullOrEmpty(cName))
    {
      SetSectionName(cName);
    }

    // Defaults are set after the section name so a new instance always has a location.
    ResetToDefaults();
  }

  private string iSectionName = "action-finder-config";

  public string GetSectionName() => iSectionName;

  public void SetSectionName(string value)
  {
    iSectionName = value;
  }

  private LocationAndSize iLocationAndSize = null!;

  /// <summary>
  /// 
  /// </summary>
  public LocationAndSize GetLocation() => iLocationAndSize;

  private void SetLocation(LocationAndSize value)
  {
    iLocationAndSize = value;
  }

  private DataSourceKind iStartupMode;

  public DataSourceKind GetStartupMode() => iStartupMode;

  public void SetStartupMode(DataSourceKind value)
  {
    iStartupMode = value;
  }

  /// <summary>
  /// 
  /// </summary>
  public void ResetToDefaults() => SetLocation(new(800, 600));


  /// <summary>
  /// Import configuration option settings.
  /// </summary>
  public void Load(XElement xml)
  {
    XElement? configXml = xml.Element(GetSectionName());
    if (configXml is not null)
    {
      // The existing location object is filled in place; with no section, the defaults and the
      // current startup mode stay as they are.
      GetLocation().Read(configXml);
      // A missing or unreadable startup mode falls back to ImportFile.
      SetStartupMode(XmlUtil.GetXElementEnumValue(configXml, ResourceStrings.ResolveString(548611425), DataSourceKind.ImportFile));
    }
  }

  /// <summary>
  /// Export configuration option settings.
  /// </summary>
  public void Save(XElement xml)
  {
    var configXml = new XElement(GetSectionName());
    xml.Add(configXml);
    GetLocation().Save(configXml);

    // The startup mode is written as a child element, matching how Load reads it.
    configXml.Add(new XElement(ResourceStrings.ResolveString(548611425), GetStartupMode()));
  }
}
