namespace Morph.Workflow.ActionCatalog;

#region Namespaces

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.ActionCategories;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

#endregion
/// <summary>
/// Shows action categories with buttons.
/// </summary>
internal class AddActionCategoriesControl : TabControl
{
    #region --Private--

    private ActionCatalogPanel _ctlFavorites;
    private TabItem _tabFavorites;
    private TextBlock _tbNoFavorites;

    #endregion

    #region Construction

    public AddActionCategoriesControl()
    {
        // this control itself is non-focussable
        Focusable = false;
        // use special style
        Template = (ControlTemplate)FindResource("CategoriesTabControl");

        // add custom categories
        foreach (var resource in ActionCategoryProvider.ActionCategories)
        {
            AddTabItem(resource);
        }

        // Favorites is added last and before SelectCategory, so a remembered favorites selection
        // can be found. It also creates _ctlFavorites, which ShowDescriptions uses.
        AddFavoritesTabItem();
        // select current category
        SelectCategory(RecentActionsHelper.SelectedCategoryName, string.Empty);
    }

    #endregion

    #region --Private--

    /// <summary>
    /// Adds a custom category as a tab item.
    /// </summary>
    /// <param name="actionCategory">The action category.</param>
    private void AddTabItem(ActionCategory actionCategory)
    {
        TextBlock textBlock = ControlFactory.CreateTextBlock(Localizer.Localize(actionCategory.Name), null,
            HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null);
        textBlock.ToolTip = actionCategory.Description;
        // Tag holds the localized name. OnSelectionChanged stores it and SelectCategory compares
        // against it, so the remembered category name is the localized one.
        TabItem item = new()
        {
            Header = textBlock,
            Tag = Localizer.Localize(actionCategory.Name),
            Style = (Style)FindResource("CategoriesTabItem")
        };
        Items.Add(item);
        //
        ActionCatalogControl ctl = new(actionCategory.Name, actionCategory.Tags);
        // Choosing an item in any category may change the favorites, so the favorites tab is
        // rebuilt.
        ctl.AddItemChosenHandler(ctlActionCategory_ItemStateChanged);
        item.Content = ctl;
    }

    /// <summary>
    /// Handles the item state change of an <see cref="ActionCatalogControl"/>.
    /// </summary>
    private void ctlActionCategory_ItemStateChanged(
        object sender, ObjectEventArgs<Tuple<string, ActionItemState>> e)
    {
        RefreshFavorites();
    }

    private void AddFavoritesTabItem()
    {
        var image = ControlFactory.CreateImage(ResourceLoader.GetImage("Icons/Star.ico"), 16, 16, null,
            HorizontalAlignment.Left, VerticalAlignment.Center, null);
        image.ToolTip = Localizer.Localize(Properties.Resources.Favorites);
        _tabFavorites = new TabItem()
        {
            Header = image,
            Tag = Localizer.Localize("Favorites"),
            Style = (Style)FindResource("CategoriesTabItem")
        };
        Items.Add(_tabFavorites);
        //
        _ctlFavorites = new ActionCatalogPanel() { Margin = new Thickness(0, 5, 0, 0) };
        // A favorite change here alters the category buttons too. All category tabs are therefore
        // refreshed before the favorites tab is rebuilt.
        _ctlFavorites.ItemStateChanged += ctlFavorites_ItemStateChanged;
        _tbNoFavorites = ControlFactory.CreateTextBlock(Localizer.Localize(Properties.Resources.NoFavoritesExist), new Thickness(10),
            HorizontalAlignment.Stretch, VerticalAlignment.Top, true, false, false, null, null);
        RefreshFavorites();
    }

    private void ctlFavorites_ItemStateChanged(
        object sender, ObjectEventArgs<Tuple<string, ActionItemState>> e)
    {
        Refresh();
        RefreshFavorites();
    }

    #endregion

    #region --Properties--

    /// <summary>
    /// Gets the currently selected category control.
    /// </summary>
    /// <value>
    /// The selected category control.
    /// </value>
    private ActionCatalogControl? SelectedCategoryControl =>
        SelectedItem == null ? null : ((TabItem)SelectedItem).Content as ActionCatalogControl;

    #endregion

    #region --Overridden--

    /// <summary>
    /// The category is remembered before the base raises SelectionChanged. A cleared selection
    /// keeps the last remembered name.
    /// </summary>
    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        if (SelectedItem != null)
            RecentActionsHelper.SelectedCategoryName = ((TabItem)SelectedItem).Tag.ToString();
        base.OnSelectionChanged(e);
    }

    #endregion

    #region --Public--

    /// <summary>
    /// Focus the first button of the selected category control.
    /// </summary>
    /// <returns></returns>
    public bool FocusFirstActionButton() =>
        SelectedCategoryControl != null && SelectedCategoryControl.FocusFirstButton();

    /// <summary>
    /// Flashes the control background for a short time.
    /// </summary>
    public void Flash()
    {
        // Category tabs move focus to their actions instead of fading. The favorites panel fades,
        // and the no-favorites text gets neither.
        if (SelectedItem is TabItem tabItem)
        {
            if (tabItem.Content is ActionCatalogControl control1)
            {
                control1.FocusActions();
                return;
            }

            if (tabItem.Content is ActionCatalogPanel control2)
                WindowHelper.FadeBackground(control2);
        }
    }

    /// <summary>
    /// Refreshes all controls.
    /// </summary>
    public void Refresh()
    {
        // refresh all tab controls
        foreach (TabItem item in Items)
        {
            if (item.Content is ActionCatalogControl ctl)
                ctl.RefreshButtons();
        }
    }

    public void RefreshFavorites()
    {
        // A null or empty favorites list shows the explanatory text instead of the panel.
        // LoadActions runs only when favorites exist.
        if (!CollectionUtil.IsListNullOrEmpty(Global.Configuration.ActionCatalog.FavoriteActions))
        {
            _ctlFavorites.LoadActions();
            _tabFavorites.Content = _ctlFavorites;
        }
        else
        {
            _tabFavorites.Content = _tbNoFavorites;
        }
    }

    /// <summary>
    /// Selects the passed category.
    /// </summary>
    /// <param name="categoryName">Name of the category.</param>
    /// <param name="tag">The tag.</param>
    public void SelectCategory(string categoryName, string tag)
    {
        // An empty category name leaves the current selection unchanged.
        if (!string.IsNullOrEmpty(categoryName))
        {
            // SingleOrDefault throws if two tabs share the same localized Tag. With no match, null
            // is assigned and the selection is cleared.
            SelectedItem = Items.OfType<TabItem>().SingleOrDefault(b => b.Tag.ToString() == categoryName);
            if (!string.IsNullOrEmpty(tag))
            {
                // The tag is applied only in category tabs; the favorites tab ignores it.
                if (SelectedItem is TabItem tabItem && tabItem.Content is ActionCatalogControl ctl)
                {
                    ctl.SelectItem(tag);
                }
            }
        }
    }

    #endregion

    #region --Public properties--

    private bool _showDescriptions = true;
    /// <summary>
    /// Gets or sets a value indicating whether to show descriptions of the actions.
    /// </summary>
    /// <value>
    /// <c>true</c> if actions' descriptions should be shown; otherwise, <c>false</c>.
    /// </value>
    public bool ShowDescriptions
    {
        get { return _showDescriptions; }
        set
        {
            _showDescriptions = value;
            // register on all tab controls
            foreach (TabItem item in Items)
            {
                if (item.Content is ActionCatalogControl ctl)
                    ctl.SetShowDescriptions(_showDescriptions);
            }
            // The favorites panel gets the setting even while its tab shows the no-favorites text,
            // so it is current when favorites appear.
            _ctlFavorites.ShowDescriptions = value;
        }
    }

    #endregion
}
