/*
 * Builds a tab strip with one tab per action category, followed by a single catalog tab. It
 * reopens the tab chosen last time through NavigationState, which OnSelectionChanged keeps up to
 * date. Category tabs hold CategoryPanel instances. The catalog tab holds either CatalogView or an
 * empty-catalog text, and UpdateCatalogContent picks between them from the workspace catalog. A
 * selection in either kind of tab refreshes the other, and save, pending-change and active-state
 * calls go to the selected panel or to every panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.ActionCategories;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.DataConnectors;

#nullable disable
namespace App.Views
{
  internal sealed class ActionCategoryTabControl : TabControl
  {
    private CatalogView catalogView;
    private TabItem catalogTab;
    private TextBlock emptyCatalogText;
    private bool isActive = true;
    
    public ActionCategoryTabControl()
    {
      this.Focusable = false;
      this.Template = (ControlTemplate) this.FindResource((object) StringResources.Get(1620345119));
      foreach (Morph.CSContracts.ActionCategories.ActionCategory s in ActionCategoryProvider.ActionCategories)
        this.AddCategoryTab(s);
      this.AddCatalogTab();
      // Tabs are matched by their Tag string: the category name for category tabs and the
      // localized catalog label for the catalog tab. If no tag matches, null is assigned, and if
      // two tabs share a tag, SingleOrDefault throws.
      this.SelectedItem = (object) Enumerable.SingleOrDefault<TabItem>(Enumerable.OfType<TabItem>((System.Collections.IEnumerable) this.Items), (Func<TabItem, bool>) (e => e.Tag.ToString() == NavigationState.GetSelectedCategory()));
    }

    private void AddCategoryTab(Morph.CSContracts.ActionCategories.ActionCategory e)
    {
      TextBlock header = ControlFactory.CreateTextBlock(e.Name);
      header.ToolTip = (object) e.Description;
      TabItem tabItem = new TabItem()
      {
        Header = (object) header,
        Tag = (object) e.Name,
        Style = (Style) this.FindResource((object) StringResources.Get(1620345092))
      };
      this.Items.Add((object) tabItem);
      CategoryPanel categoryPanel = new CategoryPanel(e.Name, e.Tags);
      // An action picked in a category may change the workspace catalog, so the catalog tab is
      // checked again to switch between the view and the empty text.
      categoryPanel.AddActionSelectedHandler((ObjectEventHandler<Tuple<string, ActionCategory>>) ((s, v) => this.UpdateCatalogContent()));
      tabItem.Content = (object) categoryPanel;
    }

    private void AddCatalogTab()
    {
      Image e = ControlFactory.CreateImage(ImageResources.GetImage(StringResources.Get(1620345132)), 16.0, 16.0);
      e.ToolTip = (object) this.Localize(StringResources.Get(1620345561));
      this.catalogTab = new TabItem()
      {
        Header = (object) e,
        Tag = (object) this.Localize(StringResources.Get(1620345536)),
        Style = (Style) this.FindResource((object) StringResources.Get(1620345092))
      };
      this.Items.Add((object) this.catalogTab);
      this.catalogView = new CatalogView()
      {
        Margin = new Thickness(0.0, 5.0, 0.0, 0.0)
      };
      this.catalogView.AddActionSelectedHandler(new ObjectEventHandler<Tuple<string, ActionCategory>>(this.OnCatalogActionSelected));
      // Both the empty text and the view must exist before UpdateCatalogContent runs, because it
      // assigns one of them as the tab's content.
      this.emptyCatalogText = ControlFactory.CreateTextBlock(this.Localize(StringResources.Get(1620345584)), new Thickness?(new Thickness(10.0)), HorizontalAlignment.Stretch, VerticalAlignment.Top, true);
      this.UpdateCatalogContent();
    }

    private void OnCatalogActionSelected(object e, ObjectEventArgs<Tuple<string, ActionCategory>> s)
    {
      this.RefreshAllCategories();
      this.UpdateCatalogContent();
    }

    private CategoryPanel GetSelectedCategoryPanel()
    {
      if (this.SelectedItem != null)
        return ((TabItem) this.SelectedItem).Content as CategoryPanel;
      return (CategoryPanel) null;
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      // The tag is stored before the base call, so the constructor's own selection writes the
      // restored value straight back.
      if (this.SelectedItem != null)
        NavigationState.SetSelectedCategory(((TabItem) this.SelectedItem).Tag.ToString());
      base.OnSelectionChanged(e);
    }

    public bool HasPendingChanges()
    {
      // Only the selected tab counts: pending edits on other category tabs are not seen, and the
      // catalog tab gives false.
      if (this.GetSelectedCategoryPanel() != null)
        return this.GetSelectedCategoryPanel().HasPendingChanges();
      return false;
    }

    public void SaveSelected()
    {
      if (this.SelectedItem == null)
        return;
      TabItem selectedItem = (TabItem) this.SelectedItem;
      CategoryPanel content = selectedItem.Content as CategoryPanel;
      if (content != null)
      {
        content.Save();
      }
      else
      {
        CatalogView content1 = selectedItem.Content as CatalogView;
        if (content1 == null)
          return;
        // The catalog view is exported as text. When the tab shows the empty-catalog text, neither
        // cast matches and nothing happens.
        TextExporter.Export((Control) content1);
      }
    }

    public void RefreshAllCategories()
    {
      foreach (TabItem tabItem in (System.Collections.IEnumerable) this.Items)
      {
        CategoryPanel content = tabItem.Content as CategoryPanel;
        if (content != null)
          content.Refresh();
      }
    }

    public void UpdateCatalogContent()
    {
      // A null or empty list shows the text block. Otherwise the view is refreshed before it
      // becomes the content.
      if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList) AppContext2.GetWorkspace().ActionCatalog.GetItems()))
      {
        this.catalogView.RefreshContent();
        this.catalogTab.Content = (object) this.catalogView;
      }
      else
        this.catalogTab.Content = (object) this.emptyCatalogText;
    }

    public bool GetIsActive()
    {
      return this.isActive;
    }

    public void SetIsActive(bool e)
    {
      this.isActive = e;
      foreach (TabItem tabItem in (System.Collections.IEnumerable) this.Items)
      {
        CategoryPanel content = tabItem.Content as CategoryPanel;
        if (content != null)
          content.SetIsActive(this.isActive);
      }
      this.catalogView.SetIsActive(e);
    }

    protected string Localize(string e)
    {
      // A null result from the localizer becomes an empty string, so the catalog tab's Tag is
      // never null for the Tag.ToString() calls.
      return Morph.CSContracts.Localization.Localizer.Localize((object) this, e) ?? string.Empty;
    }
  }
}
