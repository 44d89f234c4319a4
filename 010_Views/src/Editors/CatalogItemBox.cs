/*
 * A read-only text box whose browse button opens a file-browser dialog and remembers the catalog
 * item the user picked. Browse is the callback: it stores the result of ShowBrowseDialog in
 * selectedItem and returns that item's full path, or null when nothing was picked. SetSelectedItem
 * sets the item from code and shows its path with a localized suffix removed. ShowBrowseDialog
 * returns null when the dialog yields no catalog item or when it throws.
 */
using System;
using System.Windows;

namespace Editors
{
	internal sealed class CatalogItemBox : NameTextBox
	{
		private bool allowFolders;

		private Morph.CSContracts.Catalog.CatalogItem selectedItem;

		public CatalogItemBox()
		{
			acil(true);
			acii(ImageResources.hic(LocalizedStrings.mal(977528444)), Morph.CSContracts.Localization.Localizer.Localize(LocalizedStrings.mal(977494335)), Browse);
			// Read-only, so the text changes only through browsing or SetSelectedItem and always
			// matches selectedItem.
			base.IsReadOnly = true;
		}

		public bool AllowFolders
		{
			get
			{
				return allowFolders;
			}
			set
			{
				allowFolders = value;
			}
		}

		private string Browse(string path)
		{
			// selectedItem is overwritten even when the dialog yields no item, so an empty browse
			// clears the earlier selection and returns null.
			selectedItem = ShowBrowseDialog(path, AllowFolders, Window.GetWindow(this));
			return selectedItem?.FullPath;
		}

		public Morph.CSContracts.Catalog.CatalogItem GetSelectedItem()
		{
			return selectedItem;
		}

		public void SetSelectedItem(Morph.CSContracts.Catalog.CatalogItem item)
		{
			selectedItem = item;
			// A null item clears the text; otherwise the full path is shown, with a trailing
			// localized suffix removed if present.
			base.Text = ((selectedItem != null) ? Morph.CSContracts.Util.StringUtil.RemoveIfEndsWith(selectedItem.FullPath, LocalizedStrings.mal(977528307)) : string.Empty);
		}

		public static Morph.CSContracts.Catalog.CatalogItem ShowBrowseDialog(string path, bool allowFolders, Window owner)
		{
			try
			{
				FileBrowserView browserView = new FileBrowserView(true, owner);
				browserView.ebr(allowFolders);
				Morph.FileBrowser.FileBrowserDialog.ShowDialog(browserView, out var result, path, Morph.CSContracts.Localization.Localizer.Localize<CatalogItemBox>(LocalizedStrings.mal(977494335)), Morph.CSContracts.Localization.Localizer.Localize<CatalogItemBox>(LocalizedStrings.mal(977494335)), null, false, false, true, string.Empty, LocalizedStrings.mal(977528444), LocalizedStrings.mal(977481452), owner);
				// Any result that is not a CatalogItem, including null, leads to a null return.
				if (result is Morph.CSContracts.Catalog.CatalogItem item)
				{
					return item;
				}
				return null;
			}
			catch (Exception exception)
			{
				// The exception is shown to the user against owner and then swallowed, so callers
				// see only null.
				DialogHelper.msm(exception, Morph.CSContracts.Localization.Localizer.Localize<CatalogItemBox>(LocalizedStrings.mal(977479816)), owner);
				return null;
			}
		}
	}
}
