/*
 * Shows a catalog item's related entries as clickable icon rows, or a fixed text when it has none.
 * SetCatalogItem stores the item and passes its related list to ShowRelatedItems. ShowRelatedItems
 * rebuilds the rows and swaps the control's Content between the row panel and the empty text. Each
 * row carries its entry as its Tag, so a click is mapped back to that entry and raised to
 * subscribers through RelatedItemClicked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class RelatedItemsPanel : UserControl
    {
        /// <summary>
        /// Built once in the constructor and refilled on every ShowRelatedItems call; it becomes
        /// Content only when at least one row exists.
        /// </summary>
        private readonly StackPanel itemsPanel;

        private readonly System.Windows.Controls.TextBlock emptyText;

        /// <summary>
        /// Last item passed to SetCatalogItem; may be null.
        /// </summary>
        private CatalogItem catalogItem;

        private ObjectEventHandler<CatalogRelatedItemInfo> relatedItemClicked;

        public RelatedItemsPanel()
        {
            itemsPanel = ControlFactory.hvg(Orientation.Vertical, new Thickness(0.0, 5.0, 0.0, 5.0), null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
            // Shown in place of the row panel whenever there are no related entries.
            emptyText = ControlFactory.huw(ResourceStrings.hzz(-1197655650), new Thickness(10.0), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Top, false, false, false, null, default(double?));
        }

        public void ShowRelatedItems(List<CatalogRelatedItemInfo> relatedItems)
        {
            // Old rows are removed first so that repeated calls don't stack rows, even when the
            // new list turns out to be empty.
            itemsPanel.Children.Clear();
            // A null list and an empty list both lead to the empty text.
            if (!CollectionUtil.IsListNullOrEmpty((System.Collections.IList)relatedItems))
            {
                foreach (CatalogRelatedItemInfo item in relatedItems)
                {
                    System.Windows.Media.ImageSource icon = IconCatalog.ebl(item.IconName);
                    string name = item.Name;
                    string description = item.Description;
                    Thickness? margin = new Thickness(10.0, 5.0, 10.0, 5.0);
                    Thickness? padding = new Thickness(3.0);
                    // The entry is stored as the row's tag so the click handler can recover it by
                    // a cast instead of looking it up.
                    object tag = item;
                    RoutedEventHandler clickHandler = OnRelatedItemButtonClick;
                    IconListItem listItem = ControlFactory.hus(icon, name, description, default(double?), default(double?), margin, padding, HorizontalAlignment.Stretch, VerticalAlignment.Center, tag, clickHandler);
                    itemsPanel.Children.Add(listItem);
                }
                Content = itemsPanel;
            }
            else
            {
                Content = emptyText;
            }
        }

        private void OnRelatedItemButtonClick(object sender, RoutedEventArgs e)
        {
            // Casts the sender to Button and its Tag to the entry type; this relies on the Tag set
            // for each row in ShowRelatedItems.
            CatalogRelatedItemInfo item = (CatalogRelatedItemInfo)((Button)sender).Tag;
            this.OnRelatedItemClicked(item);
        }

        public CatalogItem GetCatalogItem()
        {
            return catalogItem;
        }

        public void SetCatalogItem(CatalogItem item)
        {
            catalogItem = item;
            // A null item, or an item whose RelatedItems is null or empty, ends with the empty
            // text shown.
            if (catalogItem != null)
            {
                ShowRelatedItems(catalogItem.RelatedItems);
            }
            else
            {
                ShowRelatedItems(null);
            }
        }

        /// <summary>
        /// Subscriptions use a compare-and-swap loop. If another thread replaced the delegate
        /// between the read and the exchange, CompareExchange returns the newer value and the loop
        /// retries with it, so no concurrent add or remove is lost.
        /// </summary>
        public event ObjectEventHandler<CatalogRelatedItemInfo> RelatedItemClicked
        {
            add
            {
                ObjectEventHandler<CatalogRelatedItemInfo> current = relatedItemClicked;
                ObjectEventHandler<CatalogRelatedItemInfo> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogRelatedItemInfo> combined = (ObjectEventHandler<CatalogRelatedItemInfo>)(object)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref relatedItemClicked, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                ObjectEventHandler<CatalogRelatedItemInfo> current = relatedItemClicked;
                ObjectEventHandler<CatalogRelatedItemInfo> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogRelatedItemInfo> reduced = (ObjectEventHandler<CatalogRelatedItemInfo>)(object)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref relatedItemClicked, reduced, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// Raises the event only when a handler is subscribed. The panel is the sender and the
        /// entry is wrapped in ObjectEventArgs.
        /// </summary>
        protected void OnRelatedItemClicked(CatalogRelatedItemInfo item)
        {
            if (relatedItemClicked != null)
            {
                relatedItemClicked(this, new ObjectEventArgs<CatalogRelatedItemInfo>(item));
            }
        }
    }
}
