/// <summary>
/// Window placement within the Morph application.
/// </summary>
internal sealed class ExecutionSettings {
  private Morph.CSContracts.Configuration.LocationAndSize location;

  private ExecutionLevel executionLevel;
  private string sectionName = ResourceStrings.ResolveString(548572041);

  /// <summary>
  /// A null or empty name keeps the default section name.
  /// </summary>
  public ExecutionSettings(string name = null) {
    if (!string.IsNullOrEmpty(name)) {
      SetSectionName(name);
    }
    ResetLocation();
  }

  public string SectionName() {
    return sectionName;
  }
  public void SetSectionName(string name) {
    sectionName = name;
  }
  public Morph.CSContracts.Configuration.LocationAndSize Location() {
    return location;
  }
  private void SetLocation(Morph.CSContracts.Configuration.LocationAndSize value) {
    location = value;
  }
  public ExecutionLevel ExecutionLevel() {
    return executionLevel;
  }
  public void SetExecutionLevel(ExecutionLevel level) {
    executionLevel = level;
  }

  public void ResetLocation() {
    SetLocation(new Morph.CSContracts.Configuration.LocationAndSize(600, 600));
  }

  /// <summary>
  /// A missing section leaves the defaults; a missing or unreadable level element falls back to
  /// Sandbox.
  /// </summary>
  public void Load(System.Xml.Linq.XElement parent) {
    System.Xml.Linq.XElement xElement = parent.Element(SectionName());
    if (xElement == null) {
      return;
    }
    Location().Read(xElement);
    SetExecutionLevel(Morph.CSContracts.Util.XmlUtil.GetXElementEnumValue(xElement, ResourceStrings.ResolveString(548572084), global::ExecutionLevel.Sandbox));
  }
  public void Save(System.Xml.Linq.XElement parent) {
    System.Xml.Linq.XElement xElement = new System.Xml.Linq.XElement(SectionName());
    parent.Add(xElement);
    Location().Save(xElement);
    // The level is written as a child element, matching how Load reads it.
    xElement.Add(new System.Xml.Linq.XElement(ResourceStrings.ResolveString(548572084), ExecutionLevel()));
  }
}
