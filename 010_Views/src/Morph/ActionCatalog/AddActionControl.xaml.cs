/*
 * Hosts an action catalog page with a filter box, the category tabs (ctlCategories) and a search
 * result list (ctlSearchResults). Typing in the filter swaps which of the two lists is visible,
 * and the Down key moves focus into the visible one. The description setting is stored in the
 * global configuration and pushed to both lists when the page loads and again when the menu
 * toggles it. One Refresh cascades to the categories, the favorites and the search results.
 * Refresh is triggered by item-state changes, by enabled search options and as the callback of the
 * hidden actions dialog.
 */
using App.Dialogs;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Morph.ActionCatalog
{
    internal partial class AddActionControl : ActionPageBase
    {
        /// <summary>
        /// The settings menu is taken from resources once in the constructor and reused on every
        /// menu button click.
        /// </summary>
        private readonly ContextMenu _cmnuSettings;
        private readonly MenuItem _mnuDescriptions;

        public AddActionControl()
        {
            InitializeComponent();

            _cmnuSettings = (ContextMenu)FindResource("ctmMain");
            // Looks up the descriptions entry by name inside the menu resource so its header can
            // be switched before opening.
            _mnuDescriptions = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, "mnuDescriptions");
        }

        public AddActionControl(string categoryName = "", string tag = "")
            :this()
        {
            SelectCategory(categoryName, tag);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // While the filter has keyboard focus the page ignores the key and skips the base
            // call, so Escape there clears the text in ctlFilter_KeyDown instead of leaving the
            // page.
            if (ctlFilter.IsKeyboardFocusWithin)
            {
                return;
            }

            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                GoBack();
            }
            base.OnKeyDown(e);
        }

        private void control_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The setting is applied on Loaded, not in the constructor.
            ShowDescriptions = Global.Configuration.ActionCatalog.ShowActionsDescription;
            SetInitialFocus();
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            // The header is recomputed from the current state each time the menu opens.
            _mnuDescriptions.Header = ctlCategories.ShowDescriptions ? Localize("_hideDescriptions") :
                Localize("_showDescriptions");

            _cmnuSettings.PlacementTarget = btnMenu;
            _cmnuSettings.IsOpen = true;
        }

        private void mnuDescriptions_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the stored setting first, then applies the new value to both lists.
            Global.Configuration.ActionCatalog.ShowActionsDescription = !Global.Configuration.ActionCatalog.ShowActionsDescription;
            ShowDescriptions = Global.Configuration.ActionCatalog.ShowActionsDescription;
        }

        private void mnuHiddenActions_Click(object sender, RoutedEventArgs e)
        {
            ShowHiddenActionsDialog(string.Empty);
        }

        private void mnuHelp_Click(object sender, RoutedEventArgs e)
        {
            Global.OpenActionsHelp();
        }

        private void ctlSearchResults_ItemStateChanged(object sender, ObjectEventArgs<Tuple<string, ItemState>> e)
        {
            Refresh();
        }

        private async void CtlSearchResults_OnSearchOptionsChanged(object sender, EventArgs e)
        {
            if (e is BoolEventArgs searchArgs)
            {
                if (searchArgs.Value)
                {
                    // Awaiting a one-millisecond delay resumes on the UI context after the current
                    // handler returns, so Refresh runs later; when the value is false nothing is
                    // refreshed.
                    await System.Threading.Tasks.Task.Delay(1);
                    Refresh();
                }
            }
        }

        private void ctlFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ctlFilter.Text = string.Empty;
            }
        }

        private void ctlFilter_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                // Handled is true only if a button actually took focus; otherwise Down keeps its
                // normal behaviour in the text box.
                e.Handled = HasFilter ? ctlSearchResults.FocusFirstActionButton() : ctlCategories.FocusFirstActionButton();
            }
        }

        private void ctlFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Exactly one of the two lists is visible at a time, chosen by whether the filter text
            // is empty.
            WpfUtil.SetVisibility(HasFilter, ctlSearchResults);
            WpfUtil.SetVisibility(!HasFilter, ctlCategories);
            // Search is refreshed even when the filter has just been cleared, passing the empty
            // text.
            RefreshSearch();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void Refresh()
        {
            ctlCategories.Refresh();
            ctlCategories.RefreshFavorites();
            RefreshSearch();
        }

        private void RefreshSearch()
        {
            ctlSearchResults.Refresh(ctlFilter.Text);
        }

        private bool HasFilter
        {
            get
            {
                return !string.IsNullOrEmpty(ctlFilter.Text);
            }
        }

        private void GoBack()
        {
            if (MainWindow.SelectedTableControl is not null)
            {
                // With a table control selected, navigation goes through Navigate; otherwise it
                // simply steps back.
                Navigator.Navigate(true, true, false);
            }
            else
            {
                Navigator.NavigateBack();
            }
        }

        public override void SetInitialFocus()
        {
            ctlFilter.Focus();
        }

        public void Flash()
        {
            ctlCategories.Flash();
        }

        public void ShowHiddenActionsDialog(string filter)
        {
            // Refresh is handed to the dialog as a callback so the lists update after hidden
            // actions change.
            HiddenActionsDialog.ShowHiddenActionsDialog(filter, Refresh, Window.GetWindow(this));
        }

        public void SelectCategory(string categoryName = "", string tag = "")
        {
            ctlCategories.SelectCategory(categoryName, tag);
        }

        /// <summary>
        /// Write-only; pushes the value to both the category tabs and the search results.
        /// </summary>
        private bool ShowDescriptions
        {
            set
            {
                ctlCategories.ShowDescriptions = value;
                ctlSearchResults.ShowDescriptions = value;
            }
        }
    }
}
