/*
 * A read-only text box with a browse button that lets the user pick a catalog item in a modal
 * catalog browser dialog and keeps the item picked. The constructor wires the button to a
 * callback. The callback runs the static BrowseCatalogItem with the window hosting the control as
 * owner, stores the result and hands back its full path for display. Code can read the stored item
 * or set one directly, which also rewrites the shown text. Errors raised while browsing are
 * reported in a message box and give null.
 */
using System;
using System.Windows;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FileBrowser;

namespace App.Dialogs
{
    internal sealed class CatalogItemPicker : ValidatedTextBox
    {
        /// <summary>
        /// Item from the last browse or from SetSelectedItem, or null when there is none. A
        /// cancelled or failed browse also sets it back to null.
        /// </summary>
        private CatalogItem catalogItem;

        /// <summary>
        /// Handed to BrowseCatalogItem as its showProcedures argument, which passes it on to the
        /// dialog's SetCatalog.
        /// </summary>
        public bool ShowFolders { get; set; } = false;

        public CatalogItemPicker()
        {
            this.ApplyButton(true);
            this.AddBrowseForProcedureButton(
                ResourceKeys.GetImage(StringTable.Get(1113228955)), Localizer.Localize(StringTable.Get(1113208881)),
                BrowseForProcedureCallback);
            // Read-only, so the text changes only through browsing or SetSelectedItem.
            this.IsReadOnly = true;
        }

        /// <summary>
        /// Callback to actually browse for a catalog item, stores the item chosen.
        /// </summary>
        /// <param name="dbObjectType"></param>
        /// <returns></returns>
        private string BrowseForProcedureCallback(string dbObjectType)
        {
            // The value the button passes in is used as the dialog's starting path. The result is
            // stored even when it is null.
            catalogItem = BrowseCatalogItem(dbObjectType, ShowFolders, Window.GetWindow(this));
            // The path returned here is what the text box shows. It is null when nothing was
            // chosen.
            return catalogItem?.FullPath;
        }

        public CatalogItem GetSelectedItem()
        {
            return catalogItem;
        }

        public void SetSelectedItem(CatalogItem value)
        {
            catalogItem = value;
            // If the full path ends with a fixed suffix, the shown text drops that suffix. A null
            // item clears the text.
            Text = (catalogItem != null)
                ? StringUtil.RemoveIfEndsWith(catalogItem.FullPath, StringTable.Get(1113228808))
                : string.Empty;
        }

        /// <summary>
        /// Displays a modal dialog to browse for a catalog item.
        /// </summary>
        /// <param name="selectedPath"></param>
        /// <param name="showProcedures"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static CatalogItem BrowseCatalogItem(string selectedPath, bool showProcedures, Window owner)
        {
            try
            {
                var bc = new CatalogBrowserDialog(true, owner);
                bc.SetCatalog(showProcedures);

                object selectedItem;
                FileBrowserDialog.ShowDialog(bc, out selectedItem, selectedPath,
                    Localizer.Localize<CatalogItemPicker>(
                        StringTable.Get(1113208881)),
                    Localizer.Localize<CatalogItemPicker>(
                        StringTable.Get(1113208881)),
                    null, false, false, true, string.Empty, StringTable.Get(1113228955),
                    "Catalog", owner
                );

                // Anything that is not a CatalogItem, including no selection, ends in null.
                var selectedProcedure = selectedItem as CatalogItem;
                if (selectedProcedure != null)
                {
                    return selectedProcedure;
                }

                return null;
            }
            catch (Exception ex)
            {
                // Any exception from building or showing the dialog is shown in an error box owned
                // by owner. Execution then falls through to return null.
                MessageBoxService.ShowOkMorphErr(ex,
                    Localizer.Localize<CatalogItemPicker>(
                        StringTable.Get(1113226164)), owner);
            }

            return null;
        }

    }
}
