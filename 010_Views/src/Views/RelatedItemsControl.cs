/*
 * Shows and edits the related items of one catalog item. SetCatalogItem stores the item and
 * displays its related list. The add and remove actions change that item's RelatedItems list
 * directly and then redisplay it. The displayed collection is a fresh copy each time, so every
 * change to the catalog item must be followed by ShowRelatedItems before it appears.
 */
namespace Views;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Wpf.Common.ModelExtensions;
using Button = System.Windows.Controls.Button;
using RoutedEventArgs = System.Windows.RoutedEventArgs;

internal sealed partial class RelatedItemsControl : UserControl
{
    private ObservableCollection<Morph.CSContracts.Catalog.CatalogRelatedItemInfo> relatedItems;
    private Morph.CSContracts.Catalog.CatalogItem catalogItem;

    public RelatedItemsControl() => InitializeComponent();

    /// <summary>
    /// A null or empty list shows the empty message and hides the item list. Otherwise each item
    /// gets its image, looked up by icon name, before it is bound.
    /// </summary>
    public void ShowRelatedItems(List<Morph.CSContracts.Catalog.CatalogRelatedItemInfo> b)
    {
        if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(b))
        {
            // The ObservableCollection constructor copies the list, so later edits to the source
            // list are not reflected here until this method runs again.
            relatedItems = new ObservableCollection<Morph.CSContracts.Catalog.CatalogRelatedItemInfo>(b);
            foreach (Morph.CSContracts.Catalog.CatalogRelatedItemInfo i in relatedItems)
                i.SetWpfImage(ImageLookup.GetImage(i.IconName));

            ItemsList.ItemsSource = relatedItems;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, EmptyMessage);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, ItemsList);
        }
        else
        {
            ItemsList.ItemsSource = null;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, EmptyMessage);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, ItemsList);
        }
    }

    private void AddButton_Click(object b, RoutedEventArgs d) => AddRelatedItem();

    private void RemoveButton_Click(object b, RoutedEventArgs d)
    {
        // Each remove button carries its row's item in Tag, and that item is removed from the
        // catalog item's own list.
        Morph.CSContracts.Catalog.CatalogRelatedItemInfo e = (Morph.CSContracts.Catalog.CatalogRelatedItemInfo)((Button)b).Tag;
        GetCatalogItem().RelatedItems.Remove(e);
        ShowRelatedItems(catalogItem.RelatedItems);
    }

    /// <summary>
    /// Nothing happens when the picker returns null. Picking the catalog item itself is rejected,
    /// as is any item whose Id is already related. Otherwise a summary holding the picked item's
    /// Id, name, description and icon name is added.
    /// </summary>
    private void AddRelatedItem()
    {
        Morph.CSContracts.Catalog.CatalogItem? e = CatalogItemPicker.PickItem(string.Empty, false, true, Window.GetWindow(this));

        if (e != null)
        {
            if (GetCatalogItem().Id == e.Id)
                ErrorReporter.ShowError(LocalizedText.Get(-1439001077), this);
            else if (GetCatalogItem().RelatedItems.Any(b => b.Id == e.Id))
                ErrorReporter.ShowError(
                    LocalizedText.Get(-1439000965),
                    this);
            else
            {
                Morph.CSContracts.Catalog.CatalogRelatedItemInfo f = new()
                {
                    Id = e.Id, Description = e.Description, IconName = e.IconName, Name = e.Name
                };

                GetCatalogItem().RelatedItems.Add(f);
                ShowRelatedItems(GetCatalogItem().RelatedItems);
            }
        }
    }

    public Morph.CSContracts.Catalog.CatalogItem GetCatalogItem() => catalogItem;

    /// <summary>
    /// A null item clears the display and shows the empty message.
    /// </summary>
    public void SetCatalogItem(Morph.CSContracts.Catalog.CatalogItem b)
    {
        catalogItem = b;
        if (catalogItem != null)
            ShowRelatedItems(catalogItem.RelatedItems);
        else
            ShowRelatedItems(null);
    }

}
