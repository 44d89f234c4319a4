/*
 * Start screen that shows either a catalog browser or a search results panel, never both.
 * AreSearchResultShown picks the visible one, and each change to that flag is followed by
 * SetAvaialabilityOfControls to swap visibility. Item requests from both panels are forwarded to
 * AppControl, by item id or by the item itself. The view mode lives in a combo box and is pushed
 * to both panels, after which only the visible panel is reloaded. Find runs a catalog search
 * through a dialog and shows its results. The new-item menu entries create items under the
 * browser's selected directory.
 */
using App;
using Morph.ServerLink;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.DataServices;
using Morph.CSContracts.Util;
using Morph.DatasetView;
using Morph.DataDrivers.ExtendedMorphSdk;

namespace Morph.Catalog
{
    /// <summary>
    /// Interaction logic for StartScreenControl.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal partial class StartScreenControl : UserControl
    {
        public StartScreenControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be assigned before any forwarding handler runs, because each handler dereferences
        /// it without a null check.
        /// </summary>
        public AppControl AppControl { get; set; }

        /// <summary>
        /// Only this class sets the flag: false on refresh and when leaving the results, true after
        /// a search that returned a list.
        /// </summary>
        public bool AreSearchResultShown { get; private set; } = false;

        /// <summary>
        /// Backspace moves the browser up one directory only while it is browsing, and marks the
        /// key handled to stop the beep; every key still reaches the base handler.
        /// </summary>
        protected override async void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Back && ctlBrowser.IsBrowsing)
            {
                await ctlBrowser.GoToParentDirectory();

                // without this line the base.OnPreviewKeyDown(e) will cause a little ding/beep when you do the keydown
                e.Handled = true;
            }
            // call the base class's method so that the key press event that we're dealing with is handled properly
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Reads the combo's current value back through ViewMode and applies it to both panels.
        /// </summary>
        private void cboViewMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetViewMode(ViewMode);
        }

        private void ctlBrowser_OpenRequest(object sender, ObjectEventArgs<CatalogItem> e)
        {
            AppControl.OpenItemByIdAsync(e.Object.Id);
        }

        private void ctlBrowser_EditRequest(object sender, ObjectEventArgs<CatalogItem> e)
        {
            AppControl.OpenCatalogItemByIdAsync(e.Object.Id);
        }

        private void ctlBrowser_EditCommandsRequest(object sender, ObjectEventArgs<CatalogItem> e)
        {
            // An edit-commands request runs the item rather than opening it for editing.
            AppControl.RunItemAsync(e.Object.Id);
        }

        private void ctlBrowser_OpenProjectRequest(object sender, ObjectEventArgs<CatalogItem> e)
        {
            AppControl.OpenWorkflowProject(e.Object);
        }

        private void ctlBrowser_EditDatasetRequest(object sender, ObjectEventArgs<CatalogItem> e)
        {
            AppControl.OpenDatasetFile(e.Object);
        }

        private void ctlBrowser_RetrieveRequest(object sender, ObjectEventArgs<CatalogItem> e)
        {
            AppControl.ActivateItemAsync(e.Object.Id);
        }

        private void ctlBrowser_EntityMoved(object sender, ObjectEventArgs<Tuple<CatalogItemBase, CatalogDirectory>> e)
        {
        }

        private void ctlBrowser_EntityRemoved(object sender, ObjectEventArgs<CatalogItemBase> e)
        {
        }

        private void ctlBrowser_DirectoryChanged(object sender, ObjectEventArgs<CatalogDirectory> e)
        {
        }

        /// <summary>
        /// Shows the browser again without reloading it, so it keeps its last directory and
        /// navigation history.
        /// </summary>
        private void ctlSearchResults_GoBackRequest(object sender, EventArgs e)
        {
            AreSearchResultShown = false;
            SetAvaialabilityOfControls();
        }

        /// <summary>
        /// Hides the results, then clears the browser history so navigation restarts at the target
        /// folder, and loads that folder; a null id is passed to RefreshAsync unchanged.
        /// </summary>
        private async void ctlSearchResults_GoToFolderRequest(object sender, ObjectEventArgs<Guid?> e)
        {
            AreSearchResultShown = false;
            SetAvaialabilityOfControls();

            ctlBrowser.ClearNavigationHistory();
            await ctlBrowser.RefreshAsync(e.Object);
        }

        private void ctlSearchResults_OpenRequest(object sender, ObjectEventArgs<CatalogItem> e)
        {
            AppControl.OpenItemByIdAsync(e.Object.Id);
        }

        /// <summary>
        /// Starts in the All mode and applies it to both panels, which also reloads the browser
        /// because results are not shown yet.
        /// </summary>
        public void Initialize()
        {
            ViewMode = CatalogViewMode.All;
            SetViewMode(ViewMode);
        }

        /// <summary>
        /// Always returns to the browser. When clear is true the navigation history is dropped
        /// first, and computations are refreshed only after the browser reload finishes.
        /// </summary>
        public async void Refresh(bool clear)
        {
            AreSearchResultShown = false;
            SetAvaialabilityOfControls();

            if (clear)
            {
                ctlBrowser.ClearNavigationHistory();
            }
            await ctlBrowser.RefreshSelectedAsync();

            RefreshComputations();
        }

        public void RefreshComputations()
        {
            ctlComputations.Refresh();
        }

        public void DiscardComputation(string computationId)
        {
            ctlComputations.Discard(computationId);
        }

        public async Task CreateDirectory()
        {
            await ctlBrowser.AddNewFolder();
        }

        /// <summary>
        /// A null dialog result skips the search; otherwise Item1 is the search text and Item2
        /// limits the search to the current directory.
        /// </summary>
        public void Find()
        {
            var searchParameters = SearchDialog.Show(Window.GetWindow(this));
            if (searchParameters != null)
            {
                DoSearch(searchParameters.Item1, searchParameters.Item2);
            }
        }

        private async void DoSearch(string searchString, bool searchCurrentDirectoryOnly)
        {
            // Current-directory searches use the browser's selected directory, or
            // TopLevelDirectory when none is selected; other searches pass null. For example, a
            // current-only search with no selection searches from TopLevelDirectory.
            Guid? currentDirectoryId = searchCurrentDirectoryOnly ? (ctlBrowser.SelectedDirectoryId == null ? ExtendedMorphServerApiClient.SearchOptions.TopLevelDirectory : ctlBrowser.SelectedDirectoryId) : (Guid?)null;
            var results = await CatalogService.SearchAsync(searchString, currentDirectoryId, Window.GetWindow(this));
            // A null result leaves the browser visible, while an empty list still switches to the
            // results panel but passes null instead of the list.
            if (results != null)
            {
                if (results.Count == 0)
                {
                    HandleSearchCompleted(null);
                }
                else
                {
                    HandleSearchCompleted(results);
                }
            }
        }

        /// <summary>
        /// Switches panels before filling the results, so UpdateResults also receives null when the
        /// search found nothing.
        /// </summary>
        private void HandleSearchCompleted(List<CatalogSearchResult> results)
        {
            AreSearchResultShown = true;
            SetAvaialabilityOfControls();

            ctlSearchResults.UpdateResults(results);
        }

        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await ctlBrowser.RefreshSelectedAsync();
        }

        /// <summary>
        /// This is used to set the availability of controls that might produce odd results if other controls are shown.
        /// </summary>
        private void SetAvaialabilityOfControls()
        {
            // The results panel follows the flag and the browser gets the opposite value, so the
            // two always swap together.
            WpfUtil.SetVisibility(AreSearchResultShown, ctlSearchResults);
            WpfUtil.SetVisibility(!AreSearchResultShown, ctlBrowser);
        }

        /// <summary>
        /// Stored only in the combo box, with no separate field; the getter reads the selected enum
        /// value back from it.
        /// </summary>
        public CatalogViewMode ViewMode
        {
            get { return cboViewMode.SelectedEnumValue<CatalogViewMode>(); }
            set { cboViewMode.Initialize<CatalogViewMode>(value); }
        }

        /// <summary>
        /// Both panels receive the mode even while hidden, but only the visible one is reloaded:
        /// the browser with its selected directory, or the results with RefreshAdvanced.
        /// </summary>
        private async void SetViewMode(CatalogViewMode viewMode)
        {
            this.ctlBrowser.SetViewMode(viewMode);
            this.ctlSearchResults.SetViewMode(viewMode);

            if (!AreSearchResultShown)
            {
                await ctlBrowser.RefreshSelectedAsync();
            }
            else
            {
                ctlSearchResults.RefreshAdvanced();
            }
        }

        /// <summary>
        /// Each new-item entry creates its item type under the browser's selected directory, which
        /// may be null.
        /// </summary>
        private void mnuDataset_Click(object sender, RoutedEventArgs e)
        {
            AddItem(CatalogResultType.Dataset, ctlBrowser.SelectedDirectoryId);
        }

        private void mnuComputedDataset_Click(object sender, RoutedEventArgs e)
        {
            AddItem(CatalogResultType.ComputedDataset, ctlBrowser.SelectedDirectoryId);
        }

        private void mnuDatabaseQuery_Click(object sender, RoutedEventArgs e)
        {
            AddItem(CatalogResultType.DatabaseQuery, ctlBrowser.SelectedDirectoryId);
        }

        private void mnuFile_Click(object sender, RoutedEventArgs e)
        {
            AddItem(CatalogResultType.File, ctlBrowser.SelectedDirectoryId);
        }

        private void mnuComputedFile_Click(object sender, RoutedEventArgs e)
        {
            AddItem(CatalogResultType.ComputedFile, ctlBrowser.SelectedDirectoryId);
        }

        private void mnuUrl_Click(object sender, RoutedEventArgs e)
        {
            AddItem(CatalogResultType.Url, ctlBrowser.SelectedDirectoryId);
        }

        private void mnuComputedUrl_Click(object sender, RoutedEventArgs e)
        {
            AddItem(CatalogResultType.ComputedUrl, ctlBrowser.SelectedDirectoryId);
        }

        private void mnuWorkflow_Click(object sender, RoutedEventArgs e)
        {
            AddItem(CatalogResultType.Workflow, ctlBrowser.SelectedDirectoryId);
        }

        private void mnuFolder_Click(object sender, RoutedEventArgs e)
        {
            AddItem(CatalogResultType.CatalogDirectory, ctlBrowser.SelectedDirectoryId);
        }

        private void mnuMetric_Click(object sender, RoutedEventArgs e)
        {
            AddItem(CatalogResultType.Metric, ctlBrowser.SelectedDirectoryId);
        }

        private void AddItem(CatalogResultType resultType, Guid? parentId)
        {
            AppControl.CreateCatalogItem(resultType, parentId);
        }
    }
}
