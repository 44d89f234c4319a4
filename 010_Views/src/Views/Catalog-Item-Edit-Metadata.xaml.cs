/*
 * Shows a catalog item's metadata in three areas: its long description, its related items and its
 * fields tab. Callers store an item with SetCatalogItem and then call RefreshDisplay, which reads
 * only that stored item. A related item chosen in the embedded list is passed outward as
 * RelatedItemChosen, with this control as the sender. The fields-text accessors pass a
 * column-width string straight through to the fields view.
 */
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for Catalog-Item-Edit-Metadata.xaml
    /// </summary>
    internal sealed partial class CatalogItemEditMetadata : UserControl
    {
        /// <summary>
        /// Item that RefreshDisplay shows; setting it does not update the view until RefreshDisplay
        /// runs.
        /// </summary>
        private CatalogItem? catalogItem;
        /// <summary>
        /// Stored and returned by the item-list accessors; no other member of this control reads
        /// it.
        /// </summary>
        private List<CatalogItem>? selectedItems;

        public event ObjectEventHandler<CatalogRelatedItemInfo>? RelatedItemChosen;

        public CatalogItemEditMetadata()
        {
            InitializeComponent();
        }

        public CatalogItem? GetCatalogItem()
        {
            return catalogItem;
        }

        public void SetCatalogItem(CatalogItem? value)
        {
            catalogItem = value;
        }
        
        public List<CatalogItem>? GetItemList()
        {
            return selectedItems;
        }

        public void SetItemList(List<CatalogItem>? value)
        {
            selectedItems = value;
        }


        /// <summary>
        /// Builds the whole display from the stored item, so call SetCatalogItem first. With an
        /// empty description the text reads "Unspecified" and DescriptionLabel is hidden.
        /// </summary>
        public void RefreshDisplay()
        {
            DescriptionText.Text = string.IsNullOrEmpty(value: GetCatalogItem().LongDescription)
                ? "Unspecified"
                : GetCatalogItem().LongDescription;
            WpfUtil.SetVisibility(visible: !string.IsNullOrEmpty(value: GetCatalogItem().LongDescription),
                elements: DescriptionLabel);

            RelatedItemsList.SetItems(GetCatalogItem().RelatedItems);
            // With null or empty fields the tab is hidden and the method returns early, so
            // FieldsView keeps whatever fields it was given before.
            if (CollectionUtil.IsListNullOrEmpty(list: GetCatalogItem().Fields))
            {
                WpfUtil.SetVisibility(visible: false, elements: FieldsTab);
                return;
            }

            WpfUtil.SetVisibility(visible: true, elements: FieldsTab);
            FieldsView.SetFields(GetCatalogItem().Fields);
        }

        private void itemsRelatedItem_ItemRelatedItemDefined(object? sender, ObjectEventArgs<CatalogRelatedItemInfo> e)
        {
            // Passes the event args on unchanged, but listeners see this control as the sender
            // instead of the inner list.
            RaiseRelatedItemChosen(e);
        }

        public string? GetFieldsText()
        {
            return FieldsView.GetColumnWidth();
        }

        public void SetFieldsText(string? listListString)
        {
            FieldsView.SetColumnWidth(listListString);
        }

        protected void RaiseRelatedItemChosen(ObjectEventArgs<CatalogRelatedItemInfo> e)
        {
            // The null-conditional call does nothing when there are no subscribers.
            RelatedItemChosen?.Invoke(sender: this, e: e);
        }
    }
}
