using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Read-only text box for choosing a catalog item through the catalog dialog.
    /// </summary>

    internal sealed class CatalogItemPicker : CatalogTextBox
    {
        private bool showInactive;
        private Morph.CSContracts.Catalog.CatalogItem catalogItem;

        /// <summary>
        /// Constructor
        /// </summary>
        public CatalogItemPicker() : base()
        {

            // Browsing is on, and the toolbar button opens the catalog dialog through
            // BrowseForPath.
            SetAllowCatalogBrowse(true);
            AddToolbarItem(ImageLoader.GetImage(ResourceStrings.GetString(-1197613654)),
                Localizer.Localize(ResourceStrings.GetString(-1197648723)), BrowseForPath);

            // Read-only, so the item can only change through the dialog or SetSelectedCatalogItem.
            IsReadOnly = true;
        }

        public bool ShowInactive { get => showInactive; set => showInactive = value; }

        /// <summary>
        /// The picked item overwrites the stored one even when it is null, so cancelling the dialog
        /// clears the selection and returns null for the path.
        /// </summary>
        private string BrowseForPath(string path)
        {
            catalogItem = (PickCatalogItem(path, ShowInactive, true, System.Windows.Window.GetWindow(this)));
            return catalogItem?.FullPath;
        }

        /// <summary>
        /// Gets the catalog item
        /// </summary>
        /// <returns></returns>
        public Morph.CSContracts.Catalog.CatalogItem GetSelectedCatalogItem()
        {
            return catalogItem;
        }

        /// <summary>
        /// Sets the catalog item
        /// </summary>
        /// <param name="item"></param>
        public void SetSelectedCatalogItem(Morph.CSContracts.Catalog.CatalogItem item)
        {
            catalogItem = item;
            // The shown text is the full path with a fixed resource suffix removed if present; a
            // null item shows an empty box.
            this.Text = catalogItem != null ? StringUtil.RemoveIfEndsWith(catalogItem.FullPath, ResourceStrings.GetString(-1197614065))
                : string.Empty;
        }

        /// <summary>
        /// Shows the catalog dialog for the specified path and returns the chosen catalog item.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="showInactive"></param>
        /// <param name="flag"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static Morph.CSContracts.Catalog.CatalogItem PickCatalogItem(string path, bool showInactive, bool flag, System.Windows.Window owner)
        {
            return CatalogDialog.ShowCatalogDialog(path, showInactive, flag, owner);
        }
    }
}
