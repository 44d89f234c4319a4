using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Util;

/// <summary>
/// Represents the settings of a section.
/// </summary>
internal sealed class SectionSettings {

    #region Fields (4)

    /// <summary>
    /// The XML node name.
    /// </summary>
    private string _xmlNodeName = "Preferences";
    /// <summary>
    /// The first flag.
    /// </summary>
    private bool _confirmTableClose = true;
    /// <summary>
    /// The second flag.
    /// </summary>
    private bool _confirmWorkflowClose = true;
    /// <summary>
    /// The favorite and hidden items.
    /// </summary>
    private ItemFlagCollection _detail = new();

    #endregion Fields

    #region Constructors (1)

    /// <summary>
    /// Initializes a new instance of the <see cref="SectionSettings"/> class.
    /// </summary>
    public SectionSettings(string? node = null) {
        // A null or empty node keeps the default element name.
        if (!String.IsNullOrEmpty(node))
            SetElementName(node!);
    }

    #endregion Constructors

    #region Methods (21)

    // Public Methods (21) 

    /// <summary>
    /// Gets the name of the xml node.
    /// </summary>
    public string GetElementName() {
        return _xmlNodeName;
    }

    /// <summary>
    /// Sets the name of the xml node.
    /// </summary>
    public void SetElementName(string value) {
        _xmlNodeName = value;
    }

    /// <summary>
    /// Gets the first flag.
    /// </summary>
    public bool GetEnabledFlag() {
        return _confirmTableClose;
    }

    /// <summary>
    /// Sets the first flag.
    /// </summary>
    public void SetEnabledFlag(bool value) {
        _confirmTableClose = value;
    }

    /// <summary>
    /// Gets the second flag.
    /// </summary>
    public bool GetVisibleFlag() {
        return _confirmWorkflowClose;
    }

    /// <summary>
    /// Sets the second flag.
    /// </summary>
    public void SetVisibleFlag(bool value) {
        _confirmWorkflowClose = value;
    }

    /// <summary>
    /// Gets the favorite and hidden items.
    /// </summary>
    public ItemFlagCollection GetDetail() {
        return _detail;
    }

    /// <summary>
    /// Sets the favorite and hidden items.
    /// </summary>
    public void SetDetail(ItemFlagCollection value) {
        _detail = value;
    }

    /// <summary>
    /// Sets the options.
    /// </summary>
    /// <param name="element">The element parent of this configuration.</param>
    public void Load(XElement element) {
        // Reads only the first direct child with this name. When that child is missing, every
        // value keeps its current state and is not reset.
        XElement? xml = element.Element(GetElementName());
        if (xml == null)
            return;
        // A missing attribute reads as true, which matches the field defaults. The attribute names
        // must stay the same as those Save writes.
        SetEnabledFlag(XmlUtil.GetXAttributeBoolValue(xml, "ConfirmTableClose", true));
        SetVisibleFlag(XmlUtil.GetXAttributeBoolValue(xml, "ConfirmWorkflowClose", true));
        GetDetail().LoadFromXml(xml);
    }

    /// <summary>
    /// Gets the options.
    /// </summary>
    /// <param name="element">The element parent of this configuration.</param>
    public void Save(XElement element) {
        // Save always appends a new child. Saving twice into the same parent gives two elements,
        // and Load reads only the first.
        XElement xml = new(GetElementName());
        element.Add(xml);

        xml.Add(
            XmlUtil.CreateAttribute("ConfirmTableClose", GetEnabledFlag()),
            XmlUtil.CreateAttribute("ConfirmWorkflowClose", GetVisibleFlag()));

        // Items are written inside the section element, which is the element Load passes to
        // LoadFromXml.
        GetDetail().SaveToXml(xml);
    }

    /// <summary>
    /// Determines whether the specified item is a favorite.
    /// </summary>
    public bool ContainsItem(string name) {
        // Here an "item" means a favorite and an "exclusion" means a hidden item.
        return GetDetail().IsFavorite(name);
    }

    /// <summary>
    /// Determines whether the specified item is hidden.
    /// </summary>
    public bool ContainsExclusion(string name) {
        return GetDetail().IsHidden(name);
    }

    /// <summary>
    /// Marks the specified item as a favorite.
    /// </summary>
    public void AddItem(string name) {
        GetDetail().SetFavorite(name);
    }

    /// <summary>
    /// Removes the favorite mark from the specified item.
    /// </summary>
    public void RemoveItem(string name) {
        GetDetail().ClearFavorite(name);
    }

    /// <summary>
    /// Marks the specified item as hidden.
    /// </summary>
    public void AddExclusion(string name) {
        GetDetail().SetHidden(name);
    }

    /// <summary>
    /// Removes the hidden mark from the specified item.
    /// </summary>
    public void RemoveExclusion(string name) {
        GetDetail().ClearHidden(name);
    }

    /// <summary>
    /// Gets the favorite items.
    /// </summary>
    public List<NamedStyle> GetItems() {
        return GetDetail().GetFavorites();
    }

    /// <summary>
    /// Gets the hidden items.
    /// </summary>
    public List<NamedStyle> GetEntries() {
        return GetDetail().GetHiddenItems();
    }

    /// <summary>
    /// Gets the actions of the hidden items.
    /// </summary>
    public List<ActionInfo> GetEntryNames() {
        List<ActionInfo> actions = new();
        // One action per hidden item, in the order GetEntries returns them.
        foreach (NamedStyle entry in GetEntries())
            actions.Add(ActionRegistry.GetActionByName(entry.Name));
        return actions;
    }
   #endregion Methods

}
