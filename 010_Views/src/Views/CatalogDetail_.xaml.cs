/*
 * Shows the related items of one catalog item in a list and lets the user add or remove them.
 * SetItem stores the catalog item, and every later add or remove edits that item's RelatedItems
 * list directly, then rebuilds the view through SetRelatedItems. The list shows a copy in an
 * ObservableCollection, so the model list, not the displayed collection, holds the current state.
 * Each displayed entry is given its icon image before binding.
 */
using Morph.CSContracts.Catalog;
using Morph.CSContracts.WpfWrapper;
using Morph.Wpf.Common.ModelExtensions;
using Morph.Wpf.Common.Utils;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for CatalogDetail_.xaml
    /// </summary>
    internal partial class RelatedItemsEditor : UserControl
    {
        private ObservableCollection<CatalogRelatedItemInfo> relatedItems;
        private CatalogItem catalogItem;
        public RelatedItemsEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null or empty list binds nothing, shows EmptyText and hides ItemsList. Otherwise the
        /// list is copied into a new collection, so every change to the model needs another call
        /// here to refresh the view.
        /// </summary>
        public void SetRelatedItems(System.Collections.Generic.List<CatalogRelatedItemInfo> items)
        {
            if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(items) == false)
            {
                relatedItems = new ObservableCollection<CatalogRelatedItemInfo>(items);
                foreach (CatalogRelatedItemInfo item in relatedItems)
                {
                    // Looks up the image by the entry's IconName and attaches it to the entry.
                    WpfModelExtensions.SetWpfImage(item, IconLibrary.FindImage(item.IconName));
                }
                ItemsList.ItemsSource = relatedItems;
                WpfUtil.SetVisibility(false, EmptyText);
                WpfUtil.SetVisibility(true, ItemsList);
            }
            else
            {
                ItemsList.ItemsSource = null;
                WpfUtil.SetVisibility(true, EmptyText);
                WpfUtil.SetVisibility(false, ItemsList);
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            SearchAndAddRelatedItem();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // The row's button carries its entry in Tag. That entry is the same object held in the
            // model list, so Remove finds it by reference.
            CatalogRelatedItemInfo item = (CatalogRelatedItemInfo)((Button)sender).Tag;
            GetItem().RelatedItems.Remove(item);
            SetRelatedItems(catalogItem.RelatedItems);
        }

        private void SearchAndAddRelatedItem()
        {
            // A null result means nothing was picked and leaves the model unchanged.
            CatalogItem selectedItem = CatalogPickerDialog.ShowPickerWithOptions(string.Empty, false, true, Window.GetWindow(this));
            if (selectedItem != null)
            {
                // An item may not relate to itself. Picking the item being edited shows an error
                // and adds nothing.
                if (GetItem().Id == selectedItem.Id)
                {
                    MessageDialogs.ShowError(ResourceStrings.ResolveString(548546035), this);
                    return;
                }

                // Ids must stay unique in RelatedItems. A second entry for an already related Id
                // is refused with an error.
                if (GetItem().RelatedItems.Any(relatedItem =>
                {
                    return relatedItem.Id == selectedItem.Id;
                }))
                {
                    MessageDialogs.ShowError(ResourceStrings.ResolveString(548545923), this);
                    return;
                }

                // The new entry copies the picked item's Id, Description, IconName and Name.
                CatalogRelatedItemInfo newItem = new CatalogRelatedItemInfo { Id = selectedItem.Id, Description = selectedItem.Description, IconName = selectedItem.IconName, Name = selectedItem.Name };
                GetItem().RelatedItems.Add(newItem);
                SetRelatedItems(GetItem().RelatedItems);
            }
        }

        public CatalogItem GetItem() => catalogItem;

        /// <summary>
        /// A null item clears the list and shows the empty text.
        /// </summary>
        public void SetItem(CatalogItem item)
        {
            catalogItem = item;
            if (catalogItem != null)
            {
                SetRelatedItems(catalogItem.RelatedItems);
            }
            else
            {
                SetRelatedItems(null);
            }
        }
    }
}
