/*
 * Holds the auto-save preferences and persists them as one child element of a given XML parent,
 * named by elementName. The stored values are the window bounds, save mode, restore prompt and two
 * folders. LoadFromXml and SaveToXml use the same element keys, so what one writes the other reads
 * back.
 */
using System.Xml.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

internal sealed class AutoSaveSettings
{
    private LocationAndSize windowBounds;
    private ExpressionMode saveMode;
    /// <summary>
    /// A non-empty constructor argument replaces this default name, and the name must be the same
    /// when saving and loading.
    /// </summary>
    private string elementName = ResourceStrings.ResolveString(548581694);
    private bool promptOnRestore = true;
    private string customFolder = string.Empty;
    private string backupFolder = string.Empty;

    public AutoSaveSettings(string name = null)
    {
        if (!string.IsNullOrEmpty(name))
            this.SetElementName(name);
        this.ResetWindowBounds();
    }

    public string GetElementName() => this.elementName;

    public void SetElementName(string name) => this.elementName = name;

    public LocationAndSize GetWindowBounds() => this.windowBounds;

    private void SetWindowBounds(LocationAndSize bounds) => this.windowBounds = bounds;

    public ExpressionMode GetSaveMode() => this.saveMode;

    public void SetSaveMode(ExpressionMode mode) => this.saveMode = mode;

    public bool GetPromptOnRestore() => this.promptOnRestore;

    public void SetPromptOnRestore(bool prompt) => this.promptOnRestore = prompt;

    public string GetCustomFolder() => this.customFolder;

    public void SetCustomFolder(string folder) => this.customFolder = folder;

    public string GetBackupFolder() => this.backupFolder;

    public void SetBackupFolder(string folder) => this.backupFolder = folder;

    /// <summary>
    /// Bounds start from LocationAndSize(860, 600) at construction and again on every reset.
    /// </summary>
    public void ResetWindowBounds()
    {
        this.SetWindowBounds(new LocationAndSize(860, 600));
    }

    public void LoadFromXml(XElement parent)
    {
        // A missing element leaves all current values unchanged.
        XElement element = parent.Element(this.GetElementName());
        if (element == null)
            return;
        // The existing bounds object is filled in place, not replaced.
        this.GetWindowBounds().Read(element);
        // Absent entries fall back to WriteExpression, prompting on, and empty folder strings.
        this.SetSaveMode(XmlUtil.GetXElementEnumValue<ExpressionMode>(element, ResourceStrings.ResolveString(548581671), ExpressionMode.WriteExpression));
        this.SetPromptOnRestore(XmlUtil.GetXElementBoolValue(element, ResourceStrings.ResolveString(548581586), true));
        this.SetCustomFolder(XmlUtil.GetXElementValue(element, ResourceStrings.ResolveString(548581618), string.Empty));
        this.SetBackupFolder(XmlUtil.GetXElementValue(element, ResourceStrings.ResolveString(548581521), string.Empty));
    }

    public void SaveToXml(XElement parent)
    {
        // Each call appends a new child, so calling it twice on one parent leaves two such
        // elements.
        XElement element = new XElement(this.GetElementName());
        parent.Add(element);
        this.GetWindowBounds().Save(element);
        element.Add(
            new XElement(ResourceStrings.ResolveString(548581671), this.GetSaveMode()),
            new XElement(ResourceStrings.ResolveString(548581586), this.GetPromptOnRestore()));
        // Empty folders are not written, and LoadFromXml reads them back as empty strings.
        XmlUtil.AddStringElementIfNotEmpty(element, ResourceStrings.ResolveString(548581618), this.GetCustomFolder());
        XmlUtil.AddStringElementIfNotEmpty(element, ResourceStrings.ResolveString(548581521), this.GetBackupFolder());
    }
}
