using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Views;

/// <summary>
/// Read-only text box that lets the user pick a catalog item.
/// </summary>
internal sealed class CatalogPathBox : ActionTextBox
{
    /// <summary>
    /// Set either by browsing or by SetSelectedItem; it can go out of step with Text if Text is set
    /// directly.
    /// </summary>
    CatalogItem SelectedItem;

    /// <summary>
    /// Initializes a new instance of the <see cref="CatalogPathBox" /> class.
    /// </summary>
    public CatalogPathBox()
    {
        // The box is read-only, so the browse action is the only way to choose an item.
        SetActionEnabled(true);
        ConfigureSyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548617762)), Localizer.Localize(ResourceStrings.ResolveString(548636988)), BrowseForItem);
        IsReadOnly = true;
    }

    /// <summary>
    /// Gets or sets a value indicating whether hidden items are shown in the picker.
    /// </summary>
    public bool ShowHiddenItems { get; set; }

    /// <summary>
    /// Lets the user pick a catalog item and returns its path.
    /// </summary>
    string BrowseForItem(string text)
    {
        // The picker is always opened with folders allowed, and its owner is the window that holds
        // this box.
        SelectedItem = BrowseCatalog(text, ShowHiddenItems, true, Window.GetWindow(this));
        // A cancelled pick returns null and also clears the selected item.
        return SelectedItem?.FullPath;
    }

    /// <summary>
    /// Gets the selected item.
    /// </summary>
    public CatalogItem GetSelectedItem()
    {
        return SelectedItem;
    }

    /// <summary>
    /// Sets the selected item.
    /// </summary>
    public void SetSelectedItem(CatalogItem item)
    {
        SelectedItem = item;
        // The resolved suffix is cut from the end of the full path, so the text can differ from
        // FullPath; a null item clears the text.
        Text = SelectedItem != null ? StringUtil.RemoveIfEndsWith(SelectedItem.FullPath, ResourceStrings.ResolveString(548617599)) : string.Empty;
    }

    /// <summary>
    /// Shows the catalog picker.
    /// </summary>
    public static CatalogItem BrowseCatalog(string path, bool showHiddenItems, bool allowFolders, Window owner)
    {
        return CatalogPickerDialog.ShowPickerWithOptions(path, showHiddenItems, allowFolders, owner);
    }

    /// <summary>
    /// Shows the catalog picker for the given result types.
    /// </summary>
    public static CatalogItem BrowseCatalog(string path, List<CatalogResultType> resultTypes, Window owner)
    {
        return CatalogPickerDialog.ShowPicker(path, resultTypes, owner);
    }
}
