/*
 * Hosts the action catalog's search box and switches between a search results view and a category
 * view depending on whether the search text is empty. Typing, clearing with Escape and outside
 * calls all funnel into UpdateVisibility and the refresh methods, which keep both child views
 * current. A saved flag also controls an empty-state panel, and a not-configured message follows
 * the server link's connection state. Arrow-down moves keyboard focus from the search box into
 * whichever view is showing.
 */
using Morph.Workflow.ActionCatalog;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows.Controls;


namespace Views
{
    /// <summary>
    /// Interaction logic for ActionCatalogControl.xaml
    /// </summary>
    internal sealed partial class ActionCatalogPanel : UserControl
    {
        /// <summary>
        /// Backs IsSecondaryPanelEnabled; starts false, so the empty-state panel stays hidden until
        /// SetSecondaryPanelEnabled(true) is called.
        /// </summary>
        private bool saveVisibility;

        public ActionCatalogPanel()
        {
            InitializeComponent();
        }

        //------------------------------------------------------------------------------------------------

        private void OnShowCapabilitiesClick(Object eventSender, System.Windows.RoutedEventArgs eventArgs)
        {
            CapabilitiesDialog.ShowCapabilitiesDialog(System.Windows.Window.GetWindow(this));
        }

        //------------------------------------------------------------------------------------------------

        private void OnRegisteredActionsChanged(Object eventSender, Morph.CSContracts.ObjectEventArgs<Tuple<String, CategoryInfo>> eventArgs)
        {
            RefreshCategories();
        }

        //------------------------------------------------------------------------------------------------

        private async void OnShowOnlyCompatibleWithCurrentDestinationsChanged(Object eventSender, Morph.CSContracts.ObjectEventArgs<bool> eventArgs)
        {
            // Only the switch to true triggers a refresh; turning the filter off leaves the
            // current lists as they are.
            if (eventArgs.Object)
            {
                // Awaiting a one-millisecond delay lets this handler return to the code that
                // raised the event before the refresh runs, so the refresh happens after that code
                // has continued.
                await Task.Delay(1);

                RefreshCategories();
            }
        }

        //------------------------------------------------------------------------------------------------

        private void OnSearchTextBox_KeyDown(Object eventSender, System.Windows.Input.KeyEventArgs eventArgs)
        {
            if (eventArgs.Key == System.Windows.Input.Key.Escape)
            {
                // Setting Text raises TextChanged, so clearing here also restores the category
                // view and empties the search results through OnSearchTextBox_TextChanged.
                SearchBox.Text = String.Empty;
                eventArgs.Handled = true;
            }
        }

        //------------------------------------------------------------------------------------------------

        private void OnSearchTextBox_PreviewKeyDown(Object eventSender, System.Windows.Input.KeyEventArgs eventArgs)
        {
            // Handled in the tunnelling preview phase so the arrow key reaches the list before the
            // text box acts on it; if no action button takes focus, Handled stays false and the
            // text box handles the key as usual.
            if (eventArgs.Key == System.Windows.Input.Key.Down)
            {
                eventArgs.Handled = IsSearchActive() ? SearchResultsControl.FocusFirstActionButton()
                                                     : CategoriesControl.FocusFirstActionButton();
            }
        }

        //------------------------------------------------------------------------------------------------

        private void OnSearchTextBox_TextChanged(Object eventSender, System.Windows.Controls.TextChangedEventArgs eventArgs)
        {
            // Visibility is updated before the results are refreshed, so the view switches as soon
            // as the text goes from empty to non-empty or back.
            UpdateVisibility();
            RefreshSearchResults();
        }

        //------------------------------------------------------------------------------------------------

        private void RefreshSearchResults()
        {
            SearchResultsControl.Refresh(SearchBox.Text);
        }

        //------------------------------------------------------------------------------------------------

        private bool IsSearchActive()
        {
            return (!String.IsNullOrEmpty(SearchBox.Text));
        }

        //------------------------------------------------------------------------------------------------

        public void UpdateVisibility()
        {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(IsSearchActive(), SearchResultsControl);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!IsSearchActive(), CategoriesControl);
            // The empty-state panel needs both the saved flag and an empty search box, e.g. flag
            // true with text "abc" shows only the search results.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(IsSecondaryPanelEnabled() && !IsSearchActive(), EmptyStatePanel);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(ServerLinkManager.GetConnectionState() == ConnectionState.NotConfigured, NotConfiguredMessage);
        }

        //------------------------------------------------------------------------------------------------

        public void RefreshCategories()
        {
            // Favorites and search results are refreshed together with the categories, using the
            // current search text, so whichever view is visible reflects the updated action list.
            CategoriesControl.Refresh();
            CategoriesControl.RefreshFavorites();
            RefreshSearchResults();
        }

        //------------------------------------------------------------------------------------------------

        public void SelectCategory(String categoryId, String actionId)
        {
            CategoriesControl.SelectCategory(categoryId, actionId);
        }

        //------------------------------------------------------------------------------------------------

        public void FocusSearchBox()
        {
            SearchBox.Focus();
        }

        //------------------------------------------------------------------------------------------------

        public void FlashCategories()
        {
            CategoriesControl.Flash();
        }

        //------------------------------------------------------------------------------------------------

        public bool GetShowDescriptions()
        {
            // Reads only the category view, so it matches the search results view only while
            // changes go through SetShowDescriptions.
            return CategoriesControl.ShowDescriptions;
        }

        //------------------------------------------------------------------------------------------------

        public void SetShowDescriptions(bool showDescriptions)
        {
            CategoriesControl.ShowDescriptions = showDescriptions;
            SearchResultsControl.ShowDescriptions = showDescriptions;
        }

        //------------------------------------------------------------------------------------------------

        public Boolean IsSecondaryPanelEnabled()
        {
            return saveVisibility;
        }

        //------------------------------------------------------------------------------------------------

        public void SetSecondaryPanelEnabled(Boolean visible)
        {
            saveVisibility = visible;
            // Visibility is reapplied immediately so the empty-state panel follows the new flag
            // without waiting for a search change.
            UpdateVisibility();
        }
    }
}
