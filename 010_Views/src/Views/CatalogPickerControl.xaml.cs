/*
 * A user control that lists catalog entries and shows a link button holding a selected id.
 * Clicking an entry downloads it through CatalogService and tells subscribers when an item comes
 * back. Clicking the link re-reports the current id. The id has no field of its own: it lives in
 * the link button's Tag, which SetSelectedId writes and GetSelectedId casts back to Guid?. Both
 * notifications are private delegate fields that are changed only through the Add/Remove handler
 * methods.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;

namespace Views
{
    /// <summary>
    /// Picks an item from the catalog and downloads it
    /// </summary>
    internal sealed partial class CatalogPickerControl : UserControl
    {
        /// <summary>
        /// Subscribers notified only when a download returns a non-null item.
        /// </summary>
        private ObjectEventHandler<CatalogItem> catalogItemDownloaded;
        /// <summary>
        /// Subscribers notified when the link button is clicked, with whatever id Tag currently
        /// holds.
        /// </summary>
        private ObjectEventHandler<Guid?> selectedIdChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public CatalogPickerControl()
        {
            InitializeComponent();
        }

        public string GetLinkText()
        {
            return linkButton.LinkText;
        }

        public void SetLinkText(string text)
        {
            // A null or empty text falls back to a resource string, so the link is never blank.
            linkButton.LinkText = string.IsNullOrEmpty(text) ? ResourceStrings.GetString(-1197663878) : text;
        }

        public Guid? GetSelectedId()
        {
            // The cast throws if Tag holds something other than a Guid or null.
            return (Guid?)linkButton.Tag;
        }

        public void SetSelectedId(Guid? id)
        {
            linkButton.Tag = id;
        }

        public IEnumerable GetItemsSource()
        {
            return itemsControl.ItemsSource;
        }

        public void SetItemsSource(IEnumerable items)
        {
            itemsControl.ItemsSource = items;
        }

        private async void OnCatalogItemClick(object sender, RoutedEventArgs e)
        {
            // Each entry's button carries its catalog Guid in Tag, and the cast throws if that Tag
            // is null. The window hosting this control is passed to the download call.
            var item = await CatalogService.DownloadItemAsync((Guid)((ActionButton)sender).Tag, true, true, false, false, Window.GetWindow(this));
            // A null result raises no event, so subscribers see successful downloads only.
            if (item != null)
                RaiseCatalogItemDownloaded(new ObjectEventArgs<CatalogItem>(item));
        }

        private void OnSelectedIdClick(object sender, RoutedEventArgs e)
        {
            // The click does not change the id. It re-announces the value already stored in Tag.
            RaiseSelectedIdChanged(new ObjectEventArgs<Guid?>(GetSelectedId()));
        }

        public void AddCatalogItemDownloadedHandler(ObjectEventHandler<CatalogItem> handler)
        {
            catalogItemDownloaded += handler;
        }

        public void RemoveCatalogItemDownloadedHandler(ObjectEventHandler<CatalogItem> handler)
        {
            catalogItemDownloaded -= handler;
        }

        public void AddSelectedIdChangedHandler(ObjectEventHandler<Guid?> handler)
        {
            selectedIdChanged += handler;
        }

        public void RemoveSelectedIdChangedHandler(ObjectEventHandler<Guid?> handler)
        {
            selectedIdChanged -= handler;
        }

        private void RaiseCatalogItemDownloaded(ObjectEventArgs<CatalogItem> e)
        {
            // The null-conditional invoke makes raising with no subscribers a no-op.
            catalogItemDownloaded?.Invoke(this, e);
        }

        private void RaiseSelectedIdChanged(ObjectEventArgs<Guid?> e)
        {
            selectedIdChanged?.Invoke(this, e);
        }
    }
}
