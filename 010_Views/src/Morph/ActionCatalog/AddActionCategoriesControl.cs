/*
 * Builds a tab control with one tab for each category from ActionCategoryProvider, followed by a
 * favorites tab at the end. Each category tab holds a CategoryControl. The favorites tab holds
 * either a shared FavoritesControl or a "no favorites" text, depending on whether the configured
 * recent action names list has entries. An item-state change in any category rebuilds the
 * favorites tab, and a change in the favorites also refreshes every category. The selected tab's
 * Tag, which is the localized category name, is written to RecentActionsHelper on every selection
 * change and read back in the constructor to restore the selection.
 */
using Morph.CSContracts;
using Morph.CSContracts.ActionCategories;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;

namespace Morph.ActionCatalog
{
    internal class AddActionCategoriesControl : TabControl
    {
        /// <summary>
        /// Created once and kept even while the tab shows the placeholder text, so ShowDescriptions
        /// can still reach it.
        /// </summary>
        private FavoritesControl _ctlFavorites;
        private TabItem _tabFavorites;
        private TextBlock _tbNoFavorites;
        /// <summary>
        /// Only stored and pushed to children by the setter; construction does not apply it to the
        /// tabs.
        /// </summary>
        private bool _showDescriptions = true;

        public AddActionCategoriesControl()
        {
            Focusable = false;
            // FindResource throws if the key cannot be resolved, so the template resource must be
            // reachable from this control.
            Template = (ControlTemplate)FindResource("tmtAddActionCategoriesControl");

            foreach (var actionCategory in ActionCategoryProvider.ActionCategories)
            {
                AddTabItem(actionCategory);
            }

            // Added after the category loop so favorites is the last tab, and before
            // SelectCategory so its Tag can be matched too.
            AddFavoritesTabItem();

            SelectCategory(RecentActionsHelper.SelectedCategoryName, string.Empty);
        }

        private void AddTabItem(ActionCategory actionCategory)
        {
            var textBlock = ControlFactory.CreateTextBlock(Localizer.Localize(actionCategory.Name));
            textBlock.ToolTip = actionCategory.Description;

            TabItem tabItem = new TabItem
            {
                Header = textBlock,
                Tag = Localizer.Localize(actionCategory.Name),
                Style = (Style)FindResource("tmtTabItem")
            };

            Items.Add(tabItem);

            CategoryControl actionCategoryControl = new CategoryControl(actionCategory.Name, actionCategory.Tags);
            // Any item change inside a category can alter the recent action list, so the favorites
            // tab is rebuilt.
            actionCategoryControl.ItemStateChanged += сtlActionCategory_ItemStateChanged;
            tabItem.Content = actionCategoryControl;

        }

        private void сtlActionCategory_ItemStateChanged(object sender, ObjectEventArgs<Tuple<string, ItemState>> e)
        {
            RefreshFavorites();
        }

        private void AddFavoritesTabItem()
        {
            var img = ControlFactory.CreateImage(ImageResources.GetImage("star_16.ico"), 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center);
            img.ToolTip = Localizer.Localize("_favorites"); ;

            _tabFavorites = new TabItem
            {
                Header = img,
                Tag = Localizer.Localize("_favorites"),
                Style = (Style)FindResource("tmtTabItem")
            };

            Items.Add(_tabFavorites);

            _ctlFavorites = new FavoritesControl { Margin = new Thickness(0, 5, 0, 0) };
            _ctlFavorites.ItemStateChanged += ctlFavorites_ItemStateChanged;

            _tbNoFavorites = ControlFactory.CreateTextBlock(Localizer.Localize("_noFavorites"), new Thickness(10), HorizontalAlignment.Stretch, VerticalAlignment.Top, true);

            // The first fill picks between the list and the placeholder, so the tab never starts
            // without content.
            RefreshFavorites();
        }

        private void ctlFavorites_ItemStateChanged(object sender, ObjectEventArgs<Tuple<string, ItemState>> e)
        {
            // Categories are refreshed before the favorites are rebuilt.
            Refresh();
            RefreshFavorites();
        }

        private CategoryControl SelectedCategoryControl
        {
            get
            {
                if (SelectedItem is null)
                {
                    return null;
                }

                // Yields null for the favorites tab, whose content is a FavoritesControl or a
                // TextBlock.
                return (((TabItem)SelectedItem).Content as CategoryControl);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectedItem != null)
            {
                // The Tag is saved before the base call raises SelectionChanged to listeners.
                RecentActionsHelper.SelectedCategoryName = ((System.Windows.Controls.TabItem)SelectedItem).Tag.ToString();
            }

            base.OnSelectionChanged(e);
        }

        public bool FocusFirstActionButton()
        {
            // False when no tab or the favorites tab is selected, or when the category has no
            // button to focus.
            return (SelectedCategoryControl != null && SelectedCategoryControl.FocusFirstActionButton());
        }

        public void Flash()
        {
            var ti = SelectedItem as TabItem;
            if (ti != null)
            {
                var ctl = ti.Content as CategoryControl;
                if (ctl != null)
                {
                    ctl.Flash();
                }
                else
                {
                    // When the placeholder TextBlock is shown, this cast yields null and nothing
                    // flashes.
                    Control favoriteCtl = ti.Content as FavoritesControl;
                    if (favoriteCtl is not null)
                    {
                        ButtonStyler.Flash(favoriteCtl);
                    }
                }
            }
        }

        public void Refresh()
        {
            foreach (TabItem ct in Items)
            {
                var ctl = ct.Content as CategoryControl;
                if (ctl != null)
                {
                    ctl.Refresh();
                }
            }
        }

        public void RefreshFavorites()
        {
            // Initialize runs on every refresh while the list is non-empty, so the favorites
            // content is rebuilt each time.
            if (!Global.Configuration.ActionCatalog.RecentActionNames.IsListNullOrEmpty())
            {
                _ctlFavorites.Initialize();
                _tabFavorites.Content = _ctlFavorites;
            }
            else
            {
                _tabFavorites.Content = _tbNoFavorites;
            }
        }

        public void SelectCategory(string categoryName, string tag)
        {
            if (!string.IsNullOrEmpty(categoryName))
            {
                // No matching Tag sets SelectedItem to null, and two tabs with the same localized
                // name make SingleOrDefault throw InvalidOperationException.
                SelectedItem = Items.OfType<TabItem>().SingleOrDefault(b => b.Tag.ToString() == categoryName);

                // A group can only be selected on a category tab; on the favorites tab the tag is
                // ignored.
                if (!string.IsNullOrEmpty(tag))
                {
                    if (SelectedItem is TabItem tabItem)
                    {
                        if (tabItem.Content is CategoryControl categoryControl)
                        {
                            categoryControl.SelectGroup(tag);
                        }
                    }
                }
            }
        }

        public bool ShowDescriptions
        {
            get { return _showDescriptions; }
            set
            {
                _showDescriptions = value;
                
                foreach (TabItem ct in Items)
                {
                    if (ct.Content is CategoryControl ctl)
                    {
                        ctl.ShowDescriptions(_showDescriptions);
                    }
                }

                // Set even while the placeholder is shown, so the list already matches when it
                // next appears.
                _ctlFavorites.ShowDescriptions = value;
            }
        }
    }
}
