/*
 * Keeps a diagram's detail level and dependency mode under an element name, and writes them to or
 * reads them from a child XML element of a given parent. LoadFrom looks up the child by the
 * current element name, so that name must be set, in the constructor or through SetElementName,
 * before loading.
 */
using System.Xml.Linq;

using Morph;
using Morph.CSContracts.Util;

internal sealed class DiagramSettings {
    public DiagramSettings(string? name = null) {
        // A null or empty name keeps the default element name from the resource strings.
        if (!string.IsNullOrEmpty(name)) {
            SetElementName(name);
        }
    }

    public string GetElementName() {
        return _name;
    }

    public void SetElementName(string name) {
        _name = name;
    }

    public DiagramDetail GetDetailLevel() {
        return _detailLevel;
    }

    public void SetDetailLevel(DiagramDetail value) {
        _detailLevel = value;
    }

    public ModuleDiagramDependencyMode GetDependencyMode() {
        return _moduleDiagramDependencyMode;
    }

    public void SetDependencyMode(ModuleDiagramDependencyMode value) {
        _moduleDiagramDependencyMode = value;
    }

    public void LoadFrom(XElement parent) {
        XElement? root = parent.Element(GetElementName());
        // If no child with this name exists, both values keep whatever they held before; otherwise
        // Normal and All are passed as the fallback values.
        if (root != null) {
            SetDetailLevel(XmlUtil.GetXElementEnumValue(root, ResourceStrings.GetString(548583197), DiagramDetail.Normal));
            SetDependencyMode(XmlUtil.GetXElementEnumValue(root, ResourceStrings.GetString(548583181), ModuleDiagramDependencyMode.All));
        }
    }

    public void SaveTo(XElement parent) {
        XElement el = new XElement(GetElementName());
        // SaveTo always appends a new child, so saving twice to one parent leaves two elements,
        // and Element in LoadFrom returns only the first of them.
        parent.Add(el);

        el.Add(new XElement(ResourceStrings.GetString(548583197), GetDetailLevel()));
        el.Add(new XElement(ResourceStrings.GetString(548583181), GetDependencyMode()));
    }

    // Fields
    private string _name = ResourceStrings.GetString(548583281);
    private DiagramDetail _detailLevel = DiagramDetail.Normal;
    /// <summary>
    /// Starts at the enum's zero value because no initializer is given, while LoadFrom uses All as
    /// its fallback.
    /// </summary>
    private ModuleDiagramDependencyMode _moduleDiagramDependencyMode;
}
