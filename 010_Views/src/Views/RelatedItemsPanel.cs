/*
 * Shows a catalog item's related items as a vertical list of image tiles, or a "no related items"
 * text block when the list is null or empty. SetCatalogItem stores the item and rebuilds the list
 * through SetItems. Each tile carries its CatalogRelatedItemInfo, which the click handler reads
 * back from the button's Tag, and a click raises ItemClicked with that info.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;

namespace Views
{
  internal sealed class RelatedItemsPanel : UserControl
  {
    private readonly StackPanel relatedItemsPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, new Thickness(0, 5, 0, 5), null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);

    private readonly TextBlock noRelatedItemsToDisplayControl = ControlFactory.CreateTextBlock("_NoRelatedItems", new Thickness(10), HorizontalAlignment.Stretch, VerticalAlignment.Top, false, false, false, null, null);

    private CatalogItem? catalogItem;

    public void SetItems(List<CatalogRelatedItemInfo>? relatedItems)
    {
      // The old tiles are cleared on every call, including for empty input.
      relatedItemsPanel.Children.Clear();
      if (CollectionUtil.IsListNullOrEmpty(relatedItems) == false)
      {
        foreach (CatalogRelatedItemInfo item in relatedItems!)
        {
          ImageSource? image = IconLibrary.FindImage(item.IconName);
          string label = item.Name;
          string toolTip = item.Description;
          Thickness titleMargin = new Thickness(10, 5, 10, 5);
          Thickness buttonMargin = new Thickness(3);

          InfoTile btn = ControlFactory.CreateImageTile(image, label, toolTip, null, null, titleMargin, buttonMargin, HorizontalAlignment.Stretch, VerticalAlignment.Center, item, ClickRelatedItemsButton);
          relatedItemsPanel.Children.Add(btn);
        }

        // Content switches between the two prebuilt controls, which are reused across calls.
        Content = relatedItemsPanel;
        return;
      }

      Content = noRelatedItemsToDisplayControl;
    }

    private void ClickRelatedItemsButton(object sender, RoutedEventArgs e)
    {
      // The cast expects the sender to be a Button whose Tag holds the related-item info.
      CatalogRelatedItemInfo button = (CatalogRelatedItemInfo)((Button)sender).Tag;
      OnItemClicked(button);
    }

    public CatalogItem? GetCatalogItem()
    {
      return catalogItem;
    }

    public void SetCatalogItem(CatalogItem? value)
    {
      catalogItem = value;
      SetItems(catalogItem?.RelatedItems);
    }

    public event ObjectEventHandler<CatalogRelatedItemInfo>? ItemClicked;

    protected void OnItemClicked(CatalogRelatedItemInfo e)
    {
      ItemClicked?.Invoke(this, new ObjectEventArgs<CatalogRelatedItemInfo>(e));
    }
  }
}
