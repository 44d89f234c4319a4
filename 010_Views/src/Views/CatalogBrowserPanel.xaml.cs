using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// Panel listing the opened catalog items, computation results and datasets together with their details.
    /// </summary>
    internal sealed partial class CatalogBrowserPanel : UserControl
    {
        #region Fields

        /// <summary>
        /// The shortcut manager of the context menu commands.
        /// </summary>
        public ShortcutManager MenuBuilder = new ShortcutManager();

        /// <summary>
        /// The parent.
        /// </summary>
        private MainTabsControl host;

        /// <summary>
        /// The previously selected tab.
        /// </summary>
        private AnalysisTab previousTab;

        /// <summary>
        /// The context menu shared by the tabs.
        /// </summary>
        private ContextMenu contextMenu;

        /// <summary>
        /// The menu item that opens the result view.
        /// </summary>
        private MenuItem openResultMenuItem;

        /// <summary>
        /// The menu item that opens the item in a workspace or imports it.
        /// </summary>
        private MenuItem openOrImportMenuItem;

        /// <summary>
        /// The menu item that removes the selected item.
        /// </summary>
        private MenuItem removeMenuItem;

        /// <summary>
        /// The menu item that reloads the items.
        /// </summary>
        private MenuItem reloadMenuItem;

        /// <summary>
        /// The last column width before the info pane is hidden.
        /// </summary>
        private GridLength? savedLeftWidth;

        /// <summary>
        /// The data refreshed handlers.
        /// </summary>
        private EventHandler dataRefreshed;

        /// <summary>
        /// The selection changed handlers.
        /// </summary>
        private EventHandler selectionChanged;

        /// <summary>
        /// The computation opened handlers.
        /// </summary>
        private ObjectEventHandler<Tuple<CatalogItem, ComputationItem>> computationOpened;

        /// <summary>
        /// The tab refresh handlers.
        /// </summary>
        private ObjectEventHandler<AnalysisTab> tabRefreshed;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CatalogBrowserPanel"/> class.
        /// </summary>
        public CatalogBrowserPanel()
        {
            this.InitializeComponent();

            // Show the splitter.
            this.SetSplitterVisible(true);

            // Subscribe computation appeared event so the matching item gets the new state.
            ServerLinkHub.GetComputationMonitor().ComputationAppeared += this.OnComputationAppeared;

            // Subscribe computation disappeared event so the item that replaced the computation is informed.
            ServerLinkHub.GetComputationMonitor().ComputationDisappeared += (computation, source) =>
            {
                // Only replacement computations are handled when they disappear. Their replaced
                // item gets the replacing computation.
                if (computation.IsReplacementItem)
                {
                    // The item is found by the replaced id, because the item still holds the old
                    // computation.
                    AnalysisTab replacedTab = this.itemList.FindItemByComputationId(computation.ReplacedComputationId);

                    replacedTab?.OnComputationReplaced(computation);
                }
            };

            // Subscribe computation updated event so the items are updated accordingly when it completes.
            ServerLinkHub.GetComputationMonitor().ComputationUpdated += this.OnComputationUpdated;

            // Refresh the status bar when the day changes.
            EventHandler dayChangedHandler = new EventHandler(this.OnDayChanged);
            // Because the text depends on the current date, an unchanged timestamp must be
            // reformatted at midnight. Otherwise the first form would keep showing for yesterday's
            // results.
            DayChangeNotifier.AddDayChanged(dayChangedHandler);

            // Create the context menu
            this.CreateContextMenu();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the parent of this instance.
        /// </summary>
        /// <returns>
        /// The parent object.
        /// </returns>
        public MainTabsControl GetHost()
        {
            return this.host;
        }

        /// <summary>
        /// Sets the parent assigned to this instance.
        /// </summary>
        /// <param name="parent">
        /// The parent to use.
        /// </param>
        public void SetHost(MainTabsControl parent)
        {
            this.host = parent;
        }

        /// <summary>
        /// Handler for the event raised when the control raises <see cref="FrameworkElement.Loaded"/>.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.RegisterShortcuts();
            this.UpdateDetails();
        }

        /// <summary>
        /// Handler for the event raised when the control raises <see cref="FrameworkElement.Unloaded"/>.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Clears the commands so they are rebuilt by RegisterShortcuts on the next Loaded.
            this.MenuBuilder.Clear3();
        }

        /// <summary>
        /// Method executed when the size of the control changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Worked example: with the control 800 wide, the split column 2 wide and the right
            // column's MinWidth 0, the left column may grow to at most 798. Math.Max keeps the
            // limit at 0 or more when the control is narrower than the split and right minimum
            // together.
            double maxWidth = Math.Max(0, e.NewSize.Width - this.splitColumn.ActualWidth - this.rightColumn.MinWidth);

            this.leftColumn.MaxWidth = maxWidth;

            // The left column is only shrunk when it no longer fits. A wider control leaves the
            // width the user dragged untouched and just raises the limit.
            if (e.NewSize.Width < this.leftColumn.ActualWidth + this.splitColumn.ActualWidth + this.rightColumn.MinWidth)
            {
                this.leftColumn.Width = new GridLength(maxWidth);
            }
        }

        /// <summary>
        /// Handler called when a computation is updated.
        /// </summary>
        /// <param name="computationItem">
        /// The computation item.
        /// </param>
        /// <param name="eventSource">
        /// The event source identifier e.g the id of the catalog item or project.
        /// </param>
        private void OnComputationUpdated(ComputationItem computationItem, string eventSource)
        {
            // If the computation replaces another one, the new state is passed to the corresponding item.
            if (computationItem.IsReplacementItem)
            {
                // A replacement is routed to the item holding the computation it replaces, looked
                // up by the old computation id. The id-based checks below are skipped for it.
                AnalysisTab currentHistoryItem = this.itemList.FindItemByComputationId(computationItem.ReplacedComputationId);

                currentHistoryItem?.HandleComputationAsync(computationItem);

                return;
            }

            // If the computation succeeded without any data, the matching item is cleared and reloaded.
            if (computationItem.State is EmptySuccessComputationState)
            {
                // An empty successful result is looked up through FindItemByNameAndFlag, not
                // FindItemByName as below. If no item matches, the completed-or-failed check below
                // still runs.
                AnalysisTab itemToUpdateFromComputation =
                            this.itemList.FindItemByNameAndFlag(computationItem.ComputationId);

                if (itemToUpdateFromComputation != null)
                {
                    itemToUpdateFromComputation.ClearComputation();
                    // The computation is cleared before the reload, so the reload does not pick up
                    // the finished computation again. The argument true is the reload flag;
                    // elsewhere false is passed.
                    itemToUpdateFromComputation.ReloadIfNeeded(true);

                    return;
                }
            }

            // If the computation completed or failed the matching item is cleared.
            if (computationItem.State.IsCompletedOrFailed.GetValueOrDefault())
            {
                AnalysisTab catalogItemForComputationFromTheHistory =
                            this.itemList.FindItemByName(computationItem.ComputationId);

                if (catalogItemForComputationFromTheHistory != null)
                {
                    catalogItemForComputationFromTheHistory.ClearComputation();

                    return;
                }
            }
        }

        /// <summary>
        /// Handler called when a computation appears.
        /// </summary>
        /// <param name="computationItem">
        /// The computation item.
        /// </param>
        /// <param name="eventSource">
        /// The event source identifier (id of a catalog item or project)
        /// </param>
        private void OnComputationAppeared(ComputationItem computationItem, string eventSource)
        {
            // If the computation replaces another one, the new state is passed to the corresponding item.
            if (computationItem.IsReplacementItem)
            {
                // Same routing as in OnComputationUpdated. Either event can be the first one to
                // carry the replacement.
                AnalysisTab itemInHistoryToRemove = this.itemList.FindItemByComputationId(computationItem.ReplacedComputationId);

                itemInHistoryToRemove?.HandleComputationAsync(computationItem);
            }
        }

        /// <summary>
        /// Handler for the event raised when the day changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnDayChanged(object sender, EventArgs e)
        {
            this.UpdateStatusBar();
        }

        /// <summary>
        /// Handler for the event raised when the format of columns changes in the column bar.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnColumnFormatChanged(object sender, ObjectEventArgs<IEnumerable<MetaColumn>> e)
        {
            this.GetSelectedTab().NotifyColumnFormatChanged(e.Object);
        }

        /// <summary>
        /// Shows a completed computation. If an item for it exists already it is simply selected,
        /// otherwise a new item is created and loaded.
        /// </summary>
        /// <param name="computationItem">
        /// The computation item.
        /// </param>
        /// <param name="eventSource">
        /// The event source (id).
        /// </param>
        public async void ShowComputationAsync(ComputationItem computationItem, string eventSource)
        {
            // Get the id that identifies the result between sessions.
            string history = string.Empty;

            // The result id is what matches the same result across sessions. States other than
            // these two leave it empty, and lookup then falls back to the event source.
            if (computationItem.State is DatasetSuccessComputationState dataset)
            {
                history = dataset.ResultId;
            }
            else if (computationItem.State is LocalSuccessComputationState localSuccessComputationState)
            {
                history = localSuccessComputationState.Id;
            }

            // Check if we have it already.
            AnalysisTab itemToUpdateFromHistory = !string.IsNullOrEmpty(history) ? this.itemList.FindItemById(history) : null;

            // If not look for it by the event source.
            if (itemToUpdateFromHistory == null && !string.IsNullOrEmpty(eventSource))
            {
                itemToUpdateFromHistory = this.itemList.FindItemByTitle(eventSource);
            }

            // If we have a hit simply select it.
            if (itemToUpdateFromHistory != null)
            {
                // An existing item is only selected. No reload happens and the refresh calls at
                // the end are skipped.
                this.itemList.SelectedItem = itemToUpdateFromHistory;

                return;
            }
            else
            {
                // Create an item from the computation.
                itemToUpdateFromHistory = this.itemList.AddItem(history, this.contextMenu);

                // Add the default menu items
                this.AddDefaultMenuItems(itemToUpdateFromHistory.GetView().AnalysisGrid.GetRowContextMenu());

                // Look for a catalog item and a project
                CatalogItem loadedCatalogItem = null;
                Project loadedProject = null;

                CatalogEventSource catalogEventSource = computationItem.EventSource as CatalogEventSource;
                ProjectFileEventSource projectFileEventSource = computationItem.EventSource as ProjectFileEventSource;

                // if it is a catalog computation, get the catalog item.
                if (catalogEventSource != null)
                {
                    // A null result means the item could not be loaded or the user cancelled. The
                    // half-built item is removed rather than left empty.
                    loadedCatalogItem = await 
                        CatalogOperations.GetItemAsync(
                                            catalogEventSource.CatalogItemId, 
                                            true, 
                                            true, 
                                            true, 
                                            true, 
                                            Window.GetWindow(this));

                    if (loadedCatalogItem == null)
                    {
                        // The boolean argument is passed as false on every failure path in this
                        // class.
                        this.itemList.RemoveItem(itemToUpdateFromHistory, false);

                        return;
                    }
                }
                // if it is a project file computation, get the project.
                else if (projectFileEventSource != null)
                {
                    loadedProject = projectFileEventSource.Project;
                }

                // Update the computation
                ComputationItem localComputationItem =
                    await ComputationFormatter.UpdateComputationAsync(computationItem.ComputationId, Window.GetWindow(this));

                // If the computation is gone return
                if (localComputationItem == null)
                {
                    this.itemList.RemoveItem(itemToUpdateFromHistory, false);

                    return;
                }

                // Update the item appropriately
                itemToUpdateFromHistory.SetCatalogItem(loadedCatalogItem);
                itemToUpdateFromHistory.SetProject(loadedProject);
                itemToUpdateFromHistory.SetComputation(localComputationItem);
                itemToUpdateFromHistory.SetParameters(localComputationItem.Parameters);
                // For a project source this passes null, because no catalog item was loaded.
                itemToUpdateFromHistory.SetCustomQuery(loadedCatalogItem?.Query);

                itemToUpdateFromHistory.BringIntoView();

                // Catalog results are loaded through the item. Project-file results carry their
                // dataset and view in the local success state.
                if (catalogEventSource != null)
                {
                    // Load the dataset and the analysis view
                    if (await itemToUpdateFromHistory.LoadDatasetAndViewAsync() == null)
                    {
                        this.itemList.RemoveItem(itemToUpdateFromHistory, false);

                        return;
                    }
                }
                else if (projectFileEventSource != null)
                {
                    // The dataset and analysis view of the successful local computation.
                    LocalSuccessComputationState localState =
                        localComputationItem.State as LocalSuccessComputationState;

                    await itemToUpdateFromHistory.LoadDatasetAsync(localState.Dataset);

                    itemToUpdateFromHistory.SetAnalysisView(localState.AnalysisView);
                    itemToUpdateFromHistory.Title = localState.TableName;
                }
            }

            // The details, the listeners and the selection are refreshed only after the item is
            // fully loaded. This way observers never see the placeholder item.
            this.UpdateDetails();

            this.OnDataRefreshed();

            this.OnSelectionChanged();
        }

        /// <summary>
        /// Shows a catalog item in a new item. The dataset is loaded from the catalog item result
        /// unless it is given.
        /// </summary>
        /// <param name="catalogItem">
        /// The catalog item.
        /// </param>
        /// <param name="dataset">
        /// The dataset.
        /// </param>
        /// <param name="analysisView">
        /// The analysis view.
        /// </param>
        public async void ShowCatalogItemAsync(CatalogItem catalogItem, Dataset dataset, AnalysisView analysisView)
        {
            // Add it to the collection.
            var tab = this.itemList.AddItem(string.Empty, this.contextMenu);

            this.AddDefaultMenuItems(tab.GetView().AnalysisGrid.GetRowContextMenu());

            // Assign the catalog item
            tab.SetCatalogItem(catalogItem);

            // Display it
            tab.BringIntoView();

            // A dataset that is passed in is shown as given, with its view. Without one, the full
            // result of the catalog item is loaded and a failed load removes the new item.
            if (dataset == null)
            {
                // Load the full result
                if (await tab.LoadFullResultAsync() == null)
                {
                    this.itemList.RemoveItem(tab, false);

                    return;
                }
            }
            else
            {
                await tab.LoadDatasetAsync(dataset);

                tab.SetAnalysisView(analysisView);
            }

            this.UpdateDetails();

            this.OnDataRefreshed();

            this.OnSelectionChanged();
        }

        /// <summary>
        /// Imports a file into a new item.
        /// </summary>
        /// <param name="datasetPath">
        /// The path of the file.
        /// </param>
        public async Task OpenDatasetAsync(string datasetPath)
        {
            // Add it to the collection.
            AnalysisTab tab = this.itemList.AddItem(string.Empty, this.contextMenu);

            this.AddDefaultMenuItems(tab.GetView().AnalysisGrid.GetRowContextMenu());

            // Display it
            tab.BringIntoView();

            // Import the file
            if (await tab.ImportFileAsync(datasetPath) == null)
            {
                this.itemList.RemoveItem(tab, false);

                return;
            }

            this.UpdateDetails();

            this.OnDataRefreshed();

            this.OnSelectionChanged();
        }

        /// <summary>
        /// Shows a dataset in a new item. The file is opened unless the dataset is given.
        /// </summary>
        /// <param name="datasetName">
        /// The dataset name or file.
        /// </param>
        /// <param name="dataset">
        /// The dataset.
        /// </param>
        /// <param name="analysisView">
        /// The analysis view.
        /// </param>
        public async Task ShowDatasetAsync(string datasetName, Dataset dataset, AnalysisView analysisView)
        {
            // Create an item.
            AnalysisTab tab = this.itemList.AddItem(string.Empty, this.contextMenu);

            this.AddDefaultMenuItems(tab.GetView().AnalysisGrid.GetRowContextMenu());

            // Display it
            tab.BringIntoView();

            // Without a dataset the file is opened by name. Otherwise the given dataset and view
            // are applied under that name.
            if (dataset == null)
            {
                // Open the file
                if (await tab.OpenFileAsync(datasetName) == null)
                {
                    this.itemList.RemoveItem(tab, false);

                    return;
                }
            }
            else
            {
                await tab.ApplyOpenedFileAsync(datasetName, dataset, analysisView);
            }

            this.UpdateDetails();

            this.OnDataRefreshed();

            this.OnSelectionChanged();
        }

        /// <summary>
        /// Indicates if the selected tab is neither running, loading nor computing.
        /// </summary>
        /// <returns>
        /// True if it is idle, False if not.
        /// </returns>
        public bool IsNotBusy()
        {
            return !this.IsTabBusy() && !this.IsTabEditing() && !this.IsTabPaused();
        }

        /// <summary>
        /// Reloads the items.
        /// </summary>
        public void ReloadItems()
        {
            this.itemList.DetachSelectedHandlers();
        }

        /// <summary>
        /// Edits the catalog item of the selected tab.
        /// </summary>
        public async void EditCatalogItemAsync()
        {
            // With no selected tab, nothing happens.
            if (this.GetSelectedTab() != null)
            {
                // Ask for confirmation if the server changed.
                if (this.GetSelectedTab().HasServerChanged() && !ServerLinkDialog2.ShowServerLinkDialog(this.GetSelectedTab().GetServerLink(), Window.GetWindow(this)))
                {
                    return;
                }

                // The view filters are applied before the item is loaded, so the editor receives
                // the filtered state.
                this.GetSelectedTab().GetView().ApplyFiltersToView(false);

                // Load catalog item
                CatalogItem loadedItem = await CatalogOperations.GetItemAsync(this.GetSelectedCatalogItem().Id, true, true, true, false, GlobalAccessor.GetMainWindow());

                // If the item was loaded and user did not cancel.
                if (loadedItem != null)
                {
                    // Edit the item and keep the reloading flag it reports.
                    bool runningStateChanged = this.GetSelectedTab().GetIsReloading();

                    if (CatalogEvents.ShowWindow(loadedItem, ref runningStateChanged, true, this.GetSelectedDataset(), this.GetSelectedTab().GetAnalysisView(), GlobalAccessor.GetMainWindow()))
                    {
                        this.GetSelectedTab().SetIsReloading(runningStateChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Indicates if the selected tab needs a reload.
        /// </summary>
        /// <returns>
        /// True if it needs a reload, False if not.
        /// </returns>
        public bool CanCommitEdits()
        {
            // No selected tab counts as nothing to reload.
            return this.GetSelectedTab()?.NeedsReload() ?? false;
        }

        /// <summary>
        /// Reloads the selected tab.
        /// </summary>
        public void CommitEdits()
        {
            this.GetSelectedTab()?.ReloadAsync();
        }

        /// <summary>
        /// Indicates if the selected tab is running.
        /// </summary>
        /// <returns>
        /// True if it is running, False if not.
        /// </returns>
        public bool IsTabBusy()
        {
            return this.GetSelectedTab() != null && this.GetSelectedTab().GetIsRunning();
        }

        /// <summary>
        /// Indicates if the selected tab is loading.
        /// </summary>
        /// <returns>
        /// True if it is loading, False if not.
        /// </returns>
        public bool IsTabEditing()
        {
            return this.GetSelectedTab() != null && this.GetSelectedTab().GetIsLoading();
        }

        /// <summary>
        /// Indicates if the selected tab is computing.
        /// </summary>
        /// <returns>
        /// True if it is computing, False if not.
        /// </returns>
        public bool IsTabPaused()
        {
            return this.GetSelectedTab() != null && this.GetSelectedTab().GetIsComputing();
        }

        /// <summary>
        /// Indicates if the selection has a catalog item or a project and is not running.
        /// </summary>
        /// <returns>
        /// True if it can be opened, False if not.
        /// </returns>
        public bool CanOpenSelection()
        {
            // A tab with neither a catalog item nor a project has nothing to reload from. A
            // running tab is excluded too.
            return (this.GetSelectedCatalogItem() != null || this.GetSelectedProject() != null) && !this.IsTabBusy();
        }

        /// <summary>
        /// Reloads the selected tab without forcing it.
        /// </summary>
        public void CloseSelectedTab()
        {
            if (!this.CanOpenSelection())
            {
                return;
            }

            // If the server changed request further confirmation.
            if (this.GetSelectedTab().HasServerChanged() && !ServerLinkDialog2.ShowServerLinkDialog(this.GetSelectedTab().GetServerLink(), Window.GetWindow(this)))
            {
                return;
            }

            // false is passed here, where the empty-result path in OnComputationUpdated passes
            // true.
            this.GetSelectedTab().ReloadIfNeeded(false);
        }

        /// <summary>
        /// Applies the changes of a running tab or cancels the load of a loading one.
        /// </summary>
        public void ToggleTabRun()
        {
            if (this.GetSelectedTab() != null)
            {
                // Running is checked before loading. A tab in both states gets its changes
                // applied, not its load cancelled.
                if (this.GetSelectedTab().GetIsRunning())
                {
                    this.GetSelectedTab().ApplyChangesAsync();
                }
                else if (this.GetSelectedTab().GetIsLoading())
                {
                    this.GetSelectedTab().CancelLoad();
                }
            }
        }

        /// <summary>
        /// Gets the catalog item of the selected tab.
        /// </summary>
        /// <returns>
        /// The catalog item or null if none is available.
        /// </returns>
        public CatalogItem GetSelectedCatalogItem()
        {
            AnalysisTab tab = this.itemList.SelectedItem as AnalysisTab;

            if (tab == null)
            {
                return null;
            }

            return tab.GetCatalogItem();
        }

        /// <summary>
        /// Gets the project of the selected tab.
        /// </summary>
        /// <returns>
        /// The project item or null if none is available.
        /// </returns>
        public Project GetSelectedProject()
        {
            AnalysisTab tab = this.itemList.SelectedItem as AnalysisTab;

            if (tab == null)
            {
                return null;
            }

            return tab.GetProject();
        }

        /// <summary>
        /// Gets the dataset of the selected tab.
        /// </summary>
        /// <returns>
        /// The dataset.
        /// </returns>
        public Dataset GetSelectedDataset()
        {
            AnalysisTab tab = this.itemList.SelectedItem as AnalysisTab;

            if (tab == null)
            {
                return null;
            }

            return tab.GetDataset();
        }

        /// <summary>
        /// Gets the dataset interface of the selected tab.
        /// </summary>
        /// <returns>
        /// The dataset.
        /// </returns>
        public IDataset GetSelectedDatasetSource()
        {
            AnalysisTab tab = this.itemList.SelectedItem as AnalysisTab;

            if (tab == null)
            {
                return null;
            }

            return tab.GetDatasetInterface();
        }

        /// <summary>
        /// Gets the computation of the selected tab.
        /// </summary>
        /// <returns>
        /// The computation item.
        /// </returns>
        public ComputationItem GetSelectedComputation()
        {
            AnalysisTab tab = this.itemList.SelectedItem as AnalysisTab;

            if (tab == null)
            {
                return null;
            }

            return tab.GetComputation();
        }

        /// <summary>
        /// Gets the import path of the selected tab.
        /// </summary>
        /// <returns>
        /// The file path.
        /// </returns>
        public string GetSelectedFilePath()
        {
            AnalysisTab tab = this.itemList.SelectedItem as AnalysisTab;

            if (tab == null)
            {
                return string.Empty;
            }

            return tab.GetImportPath();
        }

        /// <summary>
        /// Gets the file source of the selected tab.
        /// </summary>
        /// <returns>
        /// The file path.
        /// </returns>
        public string GetSelectedSourcePath()
        {
            AnalysisTab tab = this.itemList.SelectedItem as AnalysisTab;

            if (tab == null)
            {
                return string.Empty;
            }

            return tab.GetFileSource();
        }

        /// <summary>
        /// Indicates if the selected tab has a non empty dataset.
        /// </summary>
        /// <returns>
        /// True if it has a valid dataset, False if it does not.
        /// </returns>
        public bool HasSelectedDataset()
        {
            // Null and empty datasets both count as having no dataset.
            return this.GetSelectedDataset() != null && !this.GetSelectedDataset().IsEmpty;
        }

        /// <summary>
        /// Checks if the list contains any items.
        /// </summary>
        /// <returns>
        /// True if it contains at least one item, False if not.
        /// </returns>
        public bool HasItems()
        {
            return this.itemList.HasItems;
        }

        /// <summary>
        /// Gets a value indicating whether the computation of the selected tab
        /// has warnings.
        /// </summary>
        public bool HasWarnings()
        {
            // Only a selected computation with at least one warning counts.
            return this.GetSelectedComputation() != null && this.GetSelectedComputation().TotalWarnings > 0;
        }

        /// <summary>
        /// Checks if the selected item can be saved.
        /// </summary>
        /// <returns>
        /// True if it can be saved, False if not.
        /// </returns>
        public bool HasActiveFilter()
        {
            return this.itemList.CanSaveSelected();
        }

        /// <summary>
        /// Saves the selected item.
        /// </summary>
        public void ClearFilter()
        {
            this.itemList.SaveSelected();
        }

        /// <summary>
        /// Checks if the selected item can be printed.
        /// </summary>
        /// <returns>
        /// True if it can be printed, False if not.
        /// </returns>
        public bool CanGroupItems()
        {
            return this.itemList.CanPrintSelected();
        }

        /// <summary>
        /// Prints the selected item.
        /// </summary>
        public void GroupItems()
        {
            this.itemList.PrintSelected();
        }

        /// <summary>
        /// Hides all items.
        /// </summary>
        public void SortItems()
        {
            this.itemList.HideAllItems();
        }

        /// <summary>
        /// Shows all items.
        /// </summary>
        public void ExpandItems()
        {
            this.itemList.ShowAllItems();
        }

        /// <summary>
        /// Gets the grid of the selected tab.
        /// </summary>
        /// <returns>
        /// The grid or null if none is found.
        /// </returns>
        public DatasetGridControl GetSelectedColumn()
        {
            return this.GetSelectedTab()?.GetSecondaryAdapter();
        }

        /// <summary>
        /// Indicates if the selected item can be removed.
        /// </summary>
        /// <returns>
        /// True if it can be removed, False if not.
        /// </returns>
        private bool CanRemoveSelectedItem()
        {
            // Removal needs the tab to be idle in all three states, and the list must also allow
            // it.
            return !this.IsTabBusy() && !this.IsTabEditing() && !this.IsTabPaused() && this.itemList.CanRemoveSelected();
        }

        /// <summary>
        /// Updates the timestamp, counts and warnings shown in the status bar.
        /// </summary>
        private void UpdateStatusBar()
        {
            // With no selected tab the timestamp entry is left as it was; only the counts and
            // warnings below are reset.
            if (this.GetSelectedTab() != null)
            {
                // A computation finish time takes precedence over the time the tab was last
                // refreshed. With neither, the entry and its separator are hidden.
                if (this.GetSelectedTab().GetComputation() != null && this.GetSelectedTab().GetComputation().FinishTimestamp.HasValue)
                {
                    this.timestampText.Text = FormatTimestamp(this.GetSelectedTab().GetComputation());
                    // The tool tip always shows the full date and time, while the text may be
                    // shortened to today or yesterday.
                    this.timestampText.ToolTip = ResourceStrings.ResolveString(548499076) + this.GetSelectedTab().GetComputation().FinishTimestamp.Value.ToShortDateString() + ResourceStrings.ResolveString(548655082) + this.GetSelectedTab().GetComputation().FinishTimestamp.Value.ToShortTimeString();
                    WpfUtil.SetVisibility(true, this.timestampItem, this.timestampSeparator);
                }
                else if (this.GetSelectedTab().GetLastRefreshed().HasValue)
                {
                    this.timestampText.Text = FormatTimestamp(this.GetSelectedTab().GetLastRefreshed().Value);
                    this.timestampText.ToolTip = ResourceStrings.ResolveString(548499076) + this.GetSelectedTab().GetLastRefreshed().Value.ToShortDateString() + ResourceStrings.ResolveString(548655082) + this.GetSelectedTab().GetLastRefreshed().Value.ToShortTimeString();
                    WpfUtil.SetVisibility(true, this.timestampItem, this.timestampSeparator);
                }
                else
                {
                    this.timestampText.Text = string.Empty;
                    this.timestampText.ToolTip = null;
                    WpfUtil.SetVisibility(false, this.timestampItem, this.timestampSeparator);
                }
            }

            if (this.GetSelectedDataset() != null)
            {
                // The row entry shows the fields and rows of the dataset. The column entry shows
                // the same counts for the dataset source, which can differ from the displayed
                // dataset.
                this.SetCountText(this.rowCountText, this.rowCountIcon, ResourceStrings.ResolveString(548499112), this.GetSelectedDataset().Fields.Length, this.GetSelectedDataset().Length);

                if (this.GetSelectedDatasetSource() != null)
                {
                    this.SetCountText(this.columnCountText, this.columnCountIcon, ResourceStrings.ResolveString(548499025), this.GetSelectedDatasetSource().Fields.Length, this.GetSelectedDatasetSource().Length);
                }
            }
            else
            {
                this.rowCountText.Text = string.Empty;
                this.columnCountText.Text = string.Empty;
                WpfUtil.SetToolTip(null, this.rowCountIcon, this.rowCountText, this.columnCountIcon, this.columnCountText);
            }

            // The visibility is set after the texts, so an entry is never shown with stale text
            // from the previous tab.
            WpfUtil.SetVisibility(this.GetSelectedDataset() != null, this.rowCountItem);
            WpfUtil.SetVisibility(this.GetSelectedDatasetSource() != null, this.columnCountItem, this.columnCountSeparator);
            WpfUtil.SetVisibility(this.HasWarnings(), this.warningItem);

            if (this.HasWarnings())
            {
                // 99 is passed as the cap for the short link text. The tool tip below gives the
                // full, uncapped count.
                this.warningLink.LinkText = ContractsUtil.QuantityWithPlus(this.GetSelectedComputation().TotalWarnings, 99, Localizer.Localize(ResourceStrings.ResolveString(548476634)));
                WpfUtil.SetToolTip(ContractsUtil.QuantityString(this.GetSelectedComputation().TotalWarnings, Localizer.Localize(ResourceStrings.ResolveString(548476634))), this.warningIcon, this.warningLink);
            }
        }

        /// <summary>
        /// Shows the field and row counts in a status bar entry.
        /// </summary>
        /// <param name="text">The text block.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="label">The label of the tool tip.</param>
        /// <param name="fieldCount">The number of fields.</param>
        /// <param name="rowCount">The number of rows.</param>
        private void SetCountText(TextBlock text, Image icon, string label, int fieldCount, int rowCount)
        {
            // Fields come first, then rows, both formatted with the same format string.
            text.Text = fieldCount.ToString(ResourceStrings.ResolveString(548637167)) + ResourceStrings.ResolveString(548499066) + rowCount.ToString(ResourceStrings.ResolveString(548637167));

            string toolTip = label
                + ResourceStrings.ResolveString(548543202)
                + ContractsUtil.QuantityString(fieldCount, ResourceStrings.ResolveString(548569909))
                + ResourceStrings.ResolveString(548604189)
                + ContractsUtil.QuantityString(rowCount, ResourceStrings.ResolveString(548499058));

            WpfUtil.SetToolTip(toolTip, icon, text);
        }

        /// <summary>
        /// Handler for the click on the warning link.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnWarningLinkClick(object sender, RoutedEventArgs e)
        {
            this.OpenWarnings();
        }

        /// <summary>
        /// Handler for the click on the warning icon.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnWarningIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OpenWarnings();
        }

        /// <summary>
        /// Shows the details of the selected tab.
        /// </summary>
        private void UpdateDetails()
        {
            // The info pane and the empty message share a grid row, so exactly one of them is
            // visible.
            WpfUtil.SetVisibility(this.GetSelectedTab() != null, this.infoPane);
            WpfUtil.SetVisibility(this.GetSelectedTab() == null, this.emptyMessage);

            if (this.GetSelectedTab() != null)
            {
                this.infoPane.SetCatalogItem(this.GetSelectedTab().GetCatalogItem());
                this.infoPane.SetProject(this.GetSelectedTab().GetProject());
                this.infoPane.SetFilePath(this.GetSelectedTab().GetImportPath());
                this.infoPane.SetFolderPath(this.GetSelectedTab().GetFileSource());
                this.infoPane.SetParameterValues(this.GetSelectedTab().GetParameters());
                this.infoPane.SetSelection(this.GetSelectedTab().GetView());
            }
            else
            {
                // With no selection every field is reset explicitly, so the pane cannot keep
                // showing the last closed tab.
                this.infoPane.SetCatalogItem(null);
                this.infoPane.SetProject(null);
                this.infoPane.SetFilePath(string.Empty);
                this.infoPane.SetFolderPath(string.Empty);
                this.infoPane.SetParameterValues(null);
                this.infoPane.SetSelection(null);
            }

            // RefreshDetails runs after all the setters, so the pane redraws once with the full
            // set of values.
            this.infoPane.RefreshDetails();
            this.UpdateCellView();
            this.UpdateStatusBar();
        }

        /// <summary>
        /// Shows the current cell of the selected tab or its column bar.
        /// </summary>
        private void UpdateCellView()
        {
            if (this.GetSelectedTab() != null)
            {
                // The column format panel and the column bar share a grid row. The panel shows
                // when there is a current cell, the bar when there is none.
                this.columnFormatPanel.SetCell(this.GetSelectedTab().GetSecondaryAdapter().GetCurrentCell(), this.GetSelectedTab().GetSecondaryAdapter().GetCurrentColumnFormat());
                this.columnBar.Update(this.GetSelectedTab().GetSecondaryAdapter());
                WpfUtil.SetVisibility(this.GetSelectedTab().GetSecondaryAdapter().GetCurrentCell() != null, this.columnFormatPanel);
                WpfUtil.SetVisibility(this.GetSelectedTab().GetSecondaryAdapter().GetCurrentCell() == null, this.columnBar);

                return;
            }

            // With no tab both are hidden, and both are reset so they drop references to the old
            // grid.
            this.columnFormatPanel.SetCell(null, default(ColumnFormat));
            this.columnBar.Update(null);
            WpfUtil.SetVisibility(false, this.columnBar, this.columnFormatPanel);
        }

        /// <summary>
        /// Shows or hides the splitter.
        /// </summary>
        /// <param name="visible">
        /// True to show it.
        /// </param>
        public void SetSplitterVisible(bool visible)
        {
            this.resizeGrip.SetSecondaryRectangleVisible(visible);
            this.splitter.BorderThickness = new Thickness(0, 0, 0, visible ? 1 : 0);
        }

        /// <summary>
        /// Opens the warnings of the selected computation.
        /// </summary>
        private void OpenWarnings()
        {
            if (this.HasWarnings())
            {
                ComputationDialog.OpenEditDialog(this.GetSelectedCatalogItem(), this.GetSelectedComputation(), Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Handler for the event raised when an item is closed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnItemClosed(object sender, ObjectEventArgs e)
        {
            this.GetHost().GetViewModel().RefreshCommands();
            this.OnDataRefreshed();
        }

        /// <summary>
        /// Handler for the event raised when an item is opened.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnItemOpened(object sender, ObjectEventArgs e)
        {
            AnalysisTab tab = e.Object as AnalysisTab;

            if (tab != null)
            {
                this.OnComputationOpened(tab.GetCatalogItem(), tab.GetComputation());
            }

            this.GetHost().GetViewModel().RefreshCommands();
            this.OnDataRefreshed();
        }

        /// <summary>
        /// Handler for the event raised when the selected item changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnItemListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without this check, every SelectionChanged notification would refresh details,
            // commands and listeners, even when the selected tab is unchanged. previousTab is
            // updated last, so the next notification compares against the tab just shown.
            if (this.previousTab != this.itemList.GetSelectedItem())
            {
                this.UpdateDetails();
                this.GetHost().GetViewModel().RefreshCommands();
                this.OnDataRefreshed();
                this.OnSelectionChanged();
                // Must stay after the refresh calls. The listeners raised above see the new tab
                // through GetSelectedTab, not through this field.
                this.previousTab = this.itemList.GetSelectedItem();
            }
        }

        /// <summary>
        /// Handler for the event raised when the dataset of an item changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnItemDatasetChanged(object sender, ObjectEventArgs<Tuple<AnalysisTab, IDataset>> e)
        {
            this.UpdateStatusBar();
            this.infoPane.RefreshUsage();
        }

        /// <summary>
        /// Handler for the event raised when the current cell of an item changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnItemCurrentCellChanged(object sender, ObjectEventArgs<AnalysisTab> e)
        {
            this.UpdateCellView();
        }

        /// <summary>
        /// Handler for the event raised when the columns of an item change.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnItemColumnsChanged(object sender, ObjectEventArgs<AnalysisTab> e)
        {
            this.UpdateCellView();
            this.GetHost().GetViewModel().RefreshCommands();
        }

        /// <summary>
        /// Handler for the event raised when an item is refreshed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnItemRefreshed(object sender, ObjectEventArgs<AnalysisTab> e)
        {
            this.OnDataRefreshed();
        }

        /// <summary>
        /// Handler for the event raised when the parameters of an item change.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnItemParametersChanged(object sender, ObjectEventArgs<AnalysisTab> e)
        {
            // The parameters come from the tab that raised the event, not from the selected tab.
            this.infoPane.SetParameterValues(e.Object.GetParameters());
            this.infoPane.RefreshDetails();
        }

        /// <summary>
        /// Handler for the event raised when an item requests a refresh.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnItemRefreshRequested(object sender, ObjectEventArgs<AnalysisTab> e)
        {
            this.OnTabRefreshed(e);
        }

        /// <summary>
        /// Handler for the event raised when the usage of an item changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnItemUsageChanged(object sender, ObjectEventArgs<AnalysisTab> e)
        {
            this.infoPane.RefreshUsage();
        }

        /// <summary>
        /// Handler for the event raised when the result of an item changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnItemResultChanged(object sender, ObjectEventArgs<AnalysisTab> e)
        {
            this.infoPane.RefreshUsage();
        }

        /// <summary>
        /// Handler for the event raised when the notes of an item change.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnItemNotesChanged(object sender, ObjectEventArgs<AnalysisTab> e)
        {
            this.infoPane.RefreshNotes();
        }

        /// <summary>
        /// Registers the context menu commands and their handlers.
        /// </summary>
        private void RegisterShortcuts()
        {
            // Loaded can fire again after an Unloaded that cleared the manager. Resetting first
            // avoids registering the commands twice.
            this.MenuBuilder.Reset();
            this.MenuBuilder.Register(ResourceStrings.ResolveString(548499048), this.openResultMenuItem, (KeyGesture)null);
            this.MenuBuilder.Register(ResourceStrings.ResolveString(548498969), this.openOrImportMenuItem, (KeyGesture)null);
            this.MenuBuilder.Register(ResourceStrings.ResolveString(548663424), this.removeMenuItem, (KeyGesture)null);
            this.MenuBuilder.Register(ResourceStrings.ResolveString(548498953), this.reloadMenuItem, (KeyGesture)null);
            this.MenuBuilder.SetHostElement(this);
            this.MenuBuilder.AddDiagramRequestedHandler(new CanExecuteHandler(this.OnShortcutCanExecute));
            this.MenuBuilder.AddTriggeredHandler(new CommandExecutedHandler((sender, e) =>
            {
                string name = e.GetName();

                // Command names are compared with the same resolved strings they were registered
                // under. A name changed in one place must be changed in all three: Register, this
                // handler and OnShortcutCanExecute.
                if (name == ResourceStrings.ResolveString(548499048))
                {
                    this.OpenResultView();
                }
                else if (name == ResourceStrings.ResolveString(548498969))
                {
                    this.OpenOrImport();
                }
                else if (name == ResourceStrings.ResolveString(548663424))
                {
                    this.itemList.RemoveSelected();
                }
                else if (name == ResourceStrings.ResolveString(548498953))
                {
                    this.ReloadItems();
                }
            }));
            this.RefreshContextMenu();
        }

        /// <summary>
        /// Refreshes the state of the context menu commands.
        /// </summary>
        public void RefreshContextMenu()
        {
            this.MenuBuilder.RequestAll();
        }

        /// <summary>
        /// Tells whether a context menu command can execute.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnShortcutCanExecute(object sender, StatusEventArgs e)
        {
            string name = e.GetMessage();

            if (name == ResourceStrings.ResolveString(548499048))
            {
                e.SetIsHandled(this.CanOpenResultView());
            }
            else if (name == ResourceStrings.ResolveString(548498969))
            {
                e.SetIsHandled(this.CanOpenInWorkspace());
            }
            else if (name == ResourceStrings.ResolveString(548663424))
            {
                e.SetIsHandled(this.CanRemoveSelectedItem());
            }
            else if (name == ResourceStrings.ResolveString(548498953))
            {
                // Reload is only allowed while the selected tab is idle, the same rule that
                // IsNotBusy applies.
                e.SetIsHandled(this.IsNotBusy());
            }
            else
            {
                // Any command not named here is reported as able to execute.
                e.SetIsHandled(true);
            }
        }

        /// <summary>
        /// Gets the context menu and its menu items from the resources.
        /// </summary>
        private void CreateContextMenu()
        {
            // The keys resolved here must match the x:Key and x:Name values in the XAML.
            // FindResource throws when the key is missing, and the cast throws if a node is not a
            // MenuItem.
            this.contextMenu = (ContextMenu)this.FindResource(ResourceStrings.ResolveString(548499003));
            this.openResultMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.contextMenu, ResourceStrings.ResolveString(548498985));
            this.openOrImportMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.contextMenu, ResourceStrings.ResolveString(548498903));
            this.removeMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.contextMenu, ResourceStrings.ResolveString(548498884));
            this.reloadMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.contextMenu, ResourceStrings.ResolveString(548498934));
        }

        /// <summary>
        /// Handler for the event raised when the context menu opens.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnContextMenuOpened(object sender, RoutedEventArgs e)
        {
            // Enabled states are re-queried each time the menu opens, because the selection or tab
            // state may have changed since the last query.
            this.RefreshContextMenu();
        }

        /// <summary>
        /// Handler for the event raised when a related item is clicked in the details.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnRelatedItemClicked(object sender, ObjectEventArgs<CatalogRelatedItemInfo> e)
        {
            MainTabsControl.OpenItemByIdAsync(e.Object.Id);
        }

        /// <summary>
        /// Resets the view of the selected tab.
        /// </summary>
        public void RefreshSelectedTab()
        {
            this.GetSelectedTab()?.ResetView();
        }

        /// <summary>
        /// Checks if an item with the given id exists.
        /// </summary>
        /// <param name="id">The item id.</param>
        /// <returns>True if it exists, False if not.</returns>
        public bool ContainsItemById(string id)
        {
            return this.itemList.FindItemById(id) != null;
        }

        /// <summary>
        /// Passes the auto profile column setting to the column bar.
        /// </summary>
        /// <param name="value">The setting.</param>
        public void SetAutoProfileColumn(bool value)
        {
            this.columnBar.HandleAutoProfileColumnChanged(value);
        }

        /// <summary>
        /// Gets the layout mode of the selected tab.
        /// </summary>
        /// <returns>The layout mode.</returns>
        public AnalysisViewLayoutMode GetLayoutMode()
        {
            if (this.GetSelectedTab() == null)
            {
                // With no selected tab, the default layout mode is returned.
                return default(AnalysisViewLayoutMode);
            }

            return this.GetSelectedTab().GetLayoutMode();
        }

        /// <summary>
        /// Sets the layout mode of the selected tab.
        /// </summary>
        /// <param name="layoutMode">The layout mode.</param>
        public void SetLayoutMode(AnalysisViewLayoutMode layoutMode)
        {
            if (this.GetSelectedTab() != null)
            {
                this.GetSelectedTab().SetLayoutMode(layoutMode);
            }
        }

        /// <summary>
        /// Gets the filters editor of the selected tab.
        /// </summary>
        /// <returns>The filters editor.</returns>
        public FiltersEditor GetViewOptions()
        {
            return this.GetSelectedTab()?.GetViewAdapter();
        }

        /// <summary>
        /// Gets the selected tab.
        /// </summary>
        /// <returns>The selected tab or null.</returns>
        public AnalysisTab GetSelectedTab()
        {
            return this.itemList.SelectedItem as AnalysisTab;
        }

        /// <summary>
        /// Gets the current cell of the selected tab.
        /// </summary>
        /// <returns>
        /// The Cell.
        /// </returns>
        public Cell GetSelectedCell()
        {
            return this.GetSelectedColumn()?.GetCurrentCell();
        }

        /// <summary>
        /// Gets the ColumnFormat of the current cell of the selected tab.
        /// </summary>
        /// <returns>
        /// The ColumnFormat.
        /// </returns>
        public ColumnFormat GetSelectedColumnFormat()
        {
            if (this.GetSelectedColumn() == null)
            {
                // With no grid, the default column format is returned.
                return default(ColumnFormat);
            }

            return this.GetSelectedColumn().GetCurrentColumnFormat();
        }

        /// <summary>
        /// Gets the item options of the list.
        /// </summary>
        /// <returns>
        /// The setting.
        /// </returns>
        public FontSizeSetting GetListLayout()
        {
            return this.itemList.GetItemOptions();
        }

        /// <summary>
        /// Assigns the item options of the list.
        /// </summary>
        /// <param name="setting">The setting.</param>
        public void SetListLayout(FontSizeSetting setting)
        {
            this.itemList.SetItemOptions(setting);
        }

        /// <summary>
        /// Checks if the selected catalog item has GeneralCommands.
        /// </summary>
        /// <returns>
        /// True if it has at least one command, False if it does not.
        /// </returns>
        public bool HasGeneralCommands()
        {
            return this.GetSelectedCatalogItem() != null && !CollectionUtil.IsListNullOrEmpty(this.GetSelectedCatalogItem().GeneralCommands);
        }

        /// <summary>
        /// Fills a menu with all the available
        /// GeneralCommands for the selected catalog item.
        /// </summary>
        /// <param name="items">
        /// The menu items.
        /// </param>
        public void BuildCommandMenu(ItemCollection items)
        {
            if (this.HasGeneralCommands())
            {
                // Get custom arguments
                AnalysisTab historyItem = this.GetSelectedTab();

                // The menu is cleared only when there are commands to add. Otherwise the existing
                // items are left as they are.
                items.Clear();

                // Add commands
                CatalogItemContextMenu.AddCommandMenuItems(
                    items,
                    this.GetSelectedCatalogItem(),
                    historyItem.GetParameters(),
                    this.GetSelectedCatalogItem().GeneralCommands,
                    false,
                    null,
                    null,
                    null,
                    historyItem.OnCatalogCommand,
                    Window.GetWindow(this),
                    () => historyItem.GetResultId());
            }
        }

        /// <summary>
        /// Adds the default set of commands to a tab
        /// context menu.
        /// </summary>
        /// <param name="contextMenu">
        /// The context menu to fill.
        /// </param>
        private void AddDefaultMenuItems(ContextMenu contextMenu)
        {
            // A separator is appended to each new tab's row menu. It follows any items the menu
            // already holds.
            contextMenu.Items.Add(new Separator());
        }
        #endregion

        #region Miscellaneous Functions

        /// <summary>
        /// Method executed when the mouse enters the splitter.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnSplitterMouseEnter(object sender, MouseEventArgs e)
        {
            this.resizeGrip.SetBackgroundBrush((Brush)base.FindResource(ResourceStrings.ResolveString(548571825)));
        }

        /// <summary>
        /// Method executed when the mouse leaves the splitter.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnSplitterMouseLeave(object sender, MouseEventArgs e)
        {
            this.resizeGrip.SetBackgroundBrush((Brush)base.FindResource(ResourceStrings.ResolveString(548603395)));
        }

        /// <summary>
        /// Method executed when the splitter toggle expands.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnSplitterExpanded(object sender, EventArgs e)
        {
            this.ShowInfoPane();
        }

        /// <summary>
        /// Method executed when the splitter toggle collapses.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnSplitterCollapsed(object sender, EventArgs e)
        {
            this.HideInfoPane();
        }

        /// <summary>
        /// Returns a boolean value indicating if the splitter toggle is expanded.
        /// </summary>
        /// <returns>
        /// True if it is expanded, 
        /// False if it is not.
        /// </returns>
        public bool IsSplitterOn()
        {
            return this.splitter.IsExpanded;
        }

        /// <summary>
        /// Expands or collapses the splitter toggle accordingly.
        /// </summary>
        /// <param name="value">
        /// The value that indicates whether to expand it.
        /// </param>
        public void SetSplitterState(bool value)
        {
            this.splitter.SetExpanded(value);
        }

        /// <summary>
        /// Shows the info pane.
        /// </summary>
        public void ShowInfoPane()
        {
            // Show controls
            WpfUtil.SetVisibility(true, this.infoPane, this.resizeGrip);

            // Set widths
            this.splitColumn.Width = new GridLength(2);

            // savedLeftWidth has no value until the pane has been hidden once, or after
            // LoadSettings cleared it. In that case the 360 default from the XAML is used.
            if (this.savedLeftWidth.HasValue)
            {
                this.leftColumn.Width = this.savedLeftWidth.Value;
            }
            else
            {
                this.leftColumn.Width = new GridLength(360);
            }

            // Restores the minimum that HideInfoPane lowered to 9.
            this.leftColumn.MinWidth = 360;
        }

        /// <summary>
        /// Hides the info pane.
        /// </summary>
        public void HideInfoPane()
        {
            // Save width
            this.savedLeftWidth = this.leftColumn.Width;

            // Hide controls
            WpfUtil.SetVisibility(false, this.infoPane, this.resizeGrip);

            // Set width
            this.splitColumn.Width = new GridLength(0);

            // The toggle that re-expands the pane sits in this column, so the column keeps a small
            // nonzero width instead of 0. MinWidth must be lowered first, or the 360 minimum would
            // override the new width.
            this.leftColumn.MinWidth = 9;
            this.leftColumn.Width = new GridLength(9);
        }

        /// <summary>
        /// Indicates if the selected catalog item can be opened in a workspace.
        /// </summary>
        /// <returns>
        /// True if it can be opened, False if not.
        /// </returns>
        public bool CanOpenInWorkspace()
        {
            // Opening in a workspace needs a catalog item; a file or project alone is handled by
            // ImportSource.
            return !this.IsTabBusy() && !this.IsTabEditing() && !this.IsTabPaused() && this.GetSelectedCatalogItem() != null;
        }

        /// <summary>
        /// Adds a workflow action retrieving the selected catalog item with its parameters to the selected workspace.
        /// </summary>
        public void OpenInWorkspace()
        {
            if (this.GetSelectedCatalogItem() == null)
            {
                return;
            }

            // Set workflow app mode.
            Global.MainWindow.AppMode = AppMode.WorkflowEditor;

            Global.WorkflowAppControl.HideHomeScreen(true);

            // Create workflow item.
            RetrieveCatalogItemType itemType =
                RetrieveCatalogItemAction.ItemTypeFromItem(this.GetSelectedCatalogItem());

            var parameters = new CatalogParameterCollection();

            // Each parameter value is wrapped as text that may be a number expression or a string,
            // so a numeric value is not forced to either type.
            if (!CollectionUtil.IsListNullOrEmpty(this.itemList.GetSelectedItem().GetParameters()))
            {
                foreach (var parameter in this.itemList.GetSelectedItem().GetParameters())
                {
                    parameters.Add(new CatalogParameter(parameter.Key, new TypifiedText(parameter.Value, TypifiedTextType.PossibleNumberExpressionOrString)));
                }
            }

            RetrieveCatalogItemAction retrieveCatalogItemAction = new RetrieveCatalogItemAction()
                                                                                    {
                                                                                            ItemPath = new TypifiedText(this.GetSelectedCatalogItem().FullPath, TypifiedTextType.PossibleNumberExpressionOrString), 
                                                                                            ItemType = itemType, 
                                                                                            Parameters = parameters, 
                                                                                            OverrideOutput = this.GetSelectedDataset(), 
                                                                                            IsEdited = true
                                                                                    };

            Global.WorkArea.AddTableToSelectedWorkspace(
                new List<ActionBase>(1) { retrieveCatalogItemAction }, 
                null, 
                this.GetSelectedCatalogItem().Name, 
                true,
                false,
                this.GetSelectedTab().GetAnalysisView().Clone());
        }

        /// <summary>
        /// Indicates if the selected tab has a file it can be imported from.
        /// </summary>
        /// <returns>
        /// True if it has a file, False if not.
        /// </returns>
        public bool HasImportSource()
        {
            return !string.IsNullOrEmpty(this.GetSelectedFilePath()) || !string.IsNullOrEmpty(this.GetSelectedSourcePath());
        }

        /// <summary>
        /// Adds a workflow action importing the file of the selected tab to the selected workspace.
        /// </summary>
        public void ImportSource()
        {
            // Nothing is imported when neither an import path nor a file source exists.
            if (!this.HasImportSource())
            {
                return;
            }

            // Set workflow app mode.
            Global.MainWindow.AppMode = AppMode.WorkflowEditor;

            Global.WorkflowAppControl.HideHomeScreen(true);

            // Create workflow item.
            ImportDatasetAction importDatasetAction =
               !string.IsNullOrEmpty(this.GetSelectedFilePath()) ?
               new ImportDatasetAction(this.GetSelectedFilePath()) :
               new ImportDatasetAction(true, null, this.GetSelectedSourcePath());

            importDatasetAction.IsEdited = true;

            Global.WorkArea.AddTableToSelectedWorkspace(
                new List<ActionBase>(1) { importDatasetAction }, 
                null, 
                !string.IsNullOrEmpty(this.GetSelectedFilePath()) ?
                FileSystemUtil.SafeGetFileNameWithoutExtension(this.GetSelectedFilePath()) 
                : FileSystemUtil.SafeGetFileNameWithoutExtension(this.GetSelectedSourcePath()), 
                true,
                false,
                this.GetSelectedTab().GetAnalysisView().Clone());
        }

        /// <summary>
        /// Indicates if the selected tab can be opened in a workspace or imported.
        /// </summary>
        /// <returns>
        /// True if it can, False if not.
        /// </returns>
        public bool CanOpenOrImport()
        {
            return this.CanOpenInWorkspace() || this.HasImportSource();
        }

        /// <summary>
        /// Opens the selected catalog item in a workspace, or else imports the file of the selected tab.
        /// </summary>
        public void OpenOrImport()
        {
            // Opening a catalog item takes precedence over importing. The import runs only when
            // the workspace open is not allowed.
            if (this.CanOpenInWorkspace())
            {
                this.OpenInWorkspace();
            }
            else
            {
                this.ImportSource();
            }
        }

        /// <summary>
        /// Shows the dialog to jump to a specific row in the grid of the selected tab.
        /// </summary>
        public void ShowGoToRowDialog()
        {
            // HasSelectedDataset requires a non-empty dataset, so the dialog never opens on an
            // empty grid.
            if (this.HasSelectedDataset())
            {
                GoToRowDialog.ShowDialog(this.GetSelectedColumn().Grid, string.Empty, Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Indicates whether the selected tab is idle and has a dataset.
        /// </summary>
        /// <returns>
        /// True if the result view can be opened, False if not
        /// </returns>
        private bool CanOpenResultView()
        {
            // The result view needs an idle tab with a non-empty dataset.
            return !this.IsTabBusy() && !this.IsTabEditing() && !this.IsTabPaused() && this.HasSelectedDataset();
        }

        /// <summary>
        /// Opens the result view with the dataset of the selected tab.
        /// </summary>
        public void OpenResultView()
        {
            if (this.CanOpenResultView())
            {
                // The project path of a computed result
                ComputedResultBase computedResult = this.GetSelectedCatalogItem()?.Result as ComputedResultBase;
                // Results that are not computed results have no project path, and an empty string
                // is passed.
                string recordedPath = computedResult != null ? computedResult.ProjectPath : string.Empty;

                this.GetSelectedTab().GetView().ApplyFiltersToView(false);

                // The dataset source is passed only when the filters have a projection. Without
                // one, the displayed dataset already covers all columns.
                SendSaveDialog.Open(this.GetSelectedDataset(), this.GetViewOptions().GetFilters().HasProjection ? this.GetSelectedDatasetSource() : null, this.GetSelectedTab().GetAnalysisView(), this.GetItemTitle(), recordedPath, Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Gets the title of the selected tab.
        /// </summary>
        /// <returns>
        /// The title.
        /// </returns>
        private string GetItemTitle()
        {
            // Title precedence: catalog item name, then project file name, then import file name,
            // then source file name, then an empty string.
            if (this.GetSelectedCatalogItem() != null)
            {
                return this.GetSelectedCatalogItem().Name;
            }

            if (this.GetSelectedProject() != null)
            {
                return this.GetSelectedProject().FileName;
            }

            if (!string.IsNullOrEmpty(this.GetSelectedFilePath()))
            {
                return FileSystemUtil.SafeGetFileNameWithoutExtension(this.GetSelectedFilePath());
            }

            if (!string.IsNullOrEmpty(this.GetSelectedSourcePath()))
            {
                return FileSystemUtil.SafeGetFileNameWithoutExtension(this.GetSelectedSourcePath());
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the settings of the panel.
        /// </summary>
        /// <returns>The settings.</returns>
        private ViewSettings GetSettings()
        {
            return GlobalAccessor.GetConfiguration().DatasetViewerConfiguration;
        }

        /// <summary>
        /// Load the current configuration.
        /// </summary>
        public void LoadSettings()
        {
            // Show info pane.
            this.SetSplitterState(this.GetSettings().GetShowLabels());

            // The stored width is applied only when the pane is shown. Setting it on a collapsed
            // pane would widen the 9-wide column.
            if (this.IsSplitterOn())
            {
                ConfigurationUtil.SetGridLengthFromString(
                    this.GetSettings().GetLabelText(),
                    (length) =>
                    {
                        this.leftColumn.Width = length;
                    });
            }
            else
            {
                // The pane starts collapsed, so any width from an earlier hide is dropped.
                // Expanding then falls back to the 360 default.
                this.savedLeftWidth = null;
            }

            // Apply list configuration.
            this.itemList.SetSavedLocation(Global.Configuration.AnalysisViewConfiguration.GetSavedLocation());
            this.itemList.SetSavedSize(Global.Configuration.AnalysisViewConfiguration.GetSavedSize());

            // Apply ColumnBar configuration.
            this.columnBar.AggregationType = Global.Configuration.ColumnBarAggregationType;

            this.columnBar.AutoProfileColumn =
                            Global.Configuration.Preferences.GetAutoProfileColumn();

            // Item options configuration
            this.SetListLayout(this.GetSettings().GetIconSize());
        }


        /// <summary>
        /// Saves the current configuration
        /// </summary>
        public void SaveSettings()
        {
            // Save the info pane state and width
            this.GetSettings().SetShowLabels(this.IsSplitterOn());

            // Only written while expanded. When collapsed, the column is the fixed 9 and saving it
            // would replace the user's width.
            if (this.IsSplitterOn())
            {
                this.GetSettings().SetLabelText(
                    ConfigurationUtil.GridLengthToString(this.leftColumn.Width));
            }

            // Save item options configuration.
            this.GetSettings().SetIconSize(this.GetListLayout());
        }

        /// <summary>
        /// Returns a user friendly datetime string for the finish time of a computation.
        /// </summary>
        private static string FormatTimestamp(ComputationItem computationItem)
        {
            // Only states that expose a finish time can give a text. Otherwise the result is
            // empty, even when the item itself reports a finish timestamp.
            if (computationItem.State is IComputationStateWithFinishTime compWithTime)
            {
                if (compWithTime.FinishTimestamp.HasValue)
                {
                    return FormatTimestamp(compWithTime.FinishTimestamp.Value);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns a user friendly datetime string for presentation.
        /// </summary>
        private static string FormatTimestamp(DateTime dateTime)
        {
            // Worked example, run on a given day: a time earlier that day gets the first prefix
            // plus the time only. A time on the day before gets the second prefix plus the time.
            // Anything older, or in the future, gets the third form with both date and time.
            if (dateTime.Date == DateTime.Now.Date)
            {
                return ResourceStrings.ResolveString(548498838) + dateTime.ToShortTimeString();
            }

            // Comparing whole dates makes 23:59 the day before count as the previous day, even
            // when it is only minutes ago.
            if (dateTime.Date == DateTime.Now.Date.AddDays(-1))
            {
                return ResourceStrings.ResolveString(548498818) + dateTime.ToShortTimeString();
            }

            return ResourceStrings.ResolveString(548498852) + dateTime.ToShortDateString() + ResourceStrings.ResolveString(548655082) + dateTime.ToShortTimeString();
        }

        #endregion

        #region Events

        /// <summary>
        /// Event raised when the data shown changes.
        /// </summary>
        public event EventHandler DataRefreshed
        {
            // Lock-free add. The current list is read, combined with the new handler and written
            // back only if the field still holds what was read. If another thread changed it in
            // between, the loop retries with the newer value, so no handler is lost.
            add
            {
                var cachedDelegate = this.dataRefreshed;
                EventHandler previous;

                do
                {
                    previous = cachedDelegate;

                    EventHandler newDelegate = (EventHandler)Delegate.Combine(previous, value);

                    cachedDelegate = Interlocked.CompareExchange(ref this.dataRefreshed, newDelegate, previous);
                }
                while ((object)cachedDelegate != previous);
            }

            // Same compare-and-swap loop as add. Removing a handler that is not in the list leaves
            // the list unchanged.
            remove
            {
                var cachedDelegate = this.dataRefreshed;
                EventHandler previous;

                do
                {
                    previous = cachedDelegate;

                    EventHandler newDelegate =
                        (EventHandler)Delegate.Remove(previous, value);

                    cachedDelegate = Interlocked.CompareExchange(ref this.dataRefreshed, newDelegate, previous);
                }
                while ((object)cachedDelegate != previous);
            }
        }

        /// <summary>
        /// Adds a handler for the selection changed notification.
        /// </summary>
        public void AddSelectionChangedHandler(EventHandler handler)
        {
            // Same lock-free compare-and-swap pattern as the DataRefreshed accessors, here without
            // an event wrapper.
            var cachedDelegate = this.selectionChanged;
            EventHandler previous;

            do
            {
                previous = cachedDelegate;

                EventHandler newDelegate = (EventHandler)Delegate.Combine(previous, handler);

                cachedDelegate = Interlocked.CompareExchange(ref this.selectionChanged, newDelegate, previous);
            }
            while ((object)cachedDelegate != previous);
        }

        /// <summary>
        /// Removes a handler for the selection changed notification.
        /// </summary>
        public void RemoveSelectionChangedHandler(EventHandler handler)
        {
            var cachedDelegate = this.selectionChanged;
            EventHandler previous;

            do
            {
                previous = cachedDelegate;

                EventHandler newDelegate =
                    (EventHandler)Delegate.Remove(previous, handler);

                cachedDelegate = Interlocked.CompareExchange(ref this.selectionChanged, newDelegate, previous);
            }
            while ((object)cachedDelegate != previous);
        }

        /// <summary>
        /// Event raised when an item with a catalog item and a computation is opened.
        /// </summary>
        public event ObjectEventHandler<Tuple<CatalogItem, ComputationItem>> ComputationOpened
        {
            add
            {
                var cachedDelegate = this.computationOpened;
                ObjectEventHandler<Tuple<CatalogItem, ComputationItem>> previous;

                do
                {
                    previous = cachedDelegate;

                    ObjectEventHandler<Tuple<CatalogItem, ComputationItem>> newDelegate = (ObjectEventHandler<Tuple<CatalogItem, ComputationItem>>)Delegate.Combine(previous, value);

                    cachedDelegate = Interlocked.CompareExchange(ref this.computationOpened, newDelegate, previous);
                }
                while ((object)cachedDelegate != previous);
            }

            remove
            {
                var cachedDelegate = this.computationOpened;
                ObjectEventHandler<Tuple<CatalogItem, ComputationItem>> previous;

                do
                {
                    previous = cachedDelegate;

                    ObjectEventHandler<Tuple<CatalogItem, ComputationItem>> newDelegate =
                        (ObjectEventHandler<Tuple<CatalogItem, ComputationItem>>)Delegate.Remove(previous, value);

                    cachedDelegate = Interlocked.CompareExchange(ref this.computationOpened, newDelegate, previous);
                }
                while ((object)cachedDelegate != previous);
            }
        }

        /// <summary>
        /// Adds a handler for the tab refresh notification.
        /// </summary>
        public void AddTabRefreshHandler(ObjectEventHandler<AnalysisTab> handler)
        {
            var cachedDelegate = this.tabRefreshed;
            ObjectEventHandler<AnalysisTab> previous;

            do
            {
                previous = cachedDelegate;

                ObjectEventHandler<AnalysisTab> newDelegate = (ObjectEventHandler<AnalysisTab>)Delegate.Combine(previous, handler);

                cachedDelegate = Interlocked.CompareExchange(ref this.tabRefreshed, newDelegate, previous);
            }
            while ((object)cachedDelegate != previous);
        }

        /// <summary>
        /// Removes a handler for the tab refresh notification.
        /// </summary>
        public void RemoveTabRefreshHandler(ObjectEventHandler<AnalysisTab> handler)
        {
            var cachedDelegate = this.tabRefreshed;
            ObjectEventHandler<AnalysisTab> previous;

            do
            {
                previous = cachedDelegate;

                ObjectEventHandler<AnalysisTab> newDelegate =
                    (ObjectEventHandler<AnalysisTab>)Delegate.Remove(previous, handler);

                cachedDelegate = Interlocked.CompareExchange(ref this.tabRefreshed, newDelegate, previous);
            }
            while ((object)cachedDelegate != previous);
        }

        /// <summary>
        /// Raises the DataRefreshed event.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected void OnDataRefreshed(EventArgs e)
        {
            // The list is copied to a local first, so a handler removed on another thread between
            // the null check and the call cannot turn the call into a null dereference.
            var handler = this.dataRefreshed;

            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the DataRefreshed event.
        /// </summary>
        protected void OnDataRefreshed()
        {
            this.OnDataRefreshed(EventArgs.Empty);
        }

        /// <summary>
        /// Raises the selection changed notification.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected void OnSelectionChanged(EventArgs e)
        {
            var handler = this.selectionChanged;

            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the selection changed notification.
        /// </summary>
        protected void OnSelectionChanged()
        {
            this.OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Raises the ComputationOpened event.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected void OnComputationOpened(ObjectEventArgs<Tuple<CatalogItem, ComputationItem>> e)
        {
            var handler = this.computationOpened;

            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the ComputationOpened event.
        /// </summary>
        /// <param name="catalogItem">
        /// The associated Catalog item.
        /// </param>
        /// <param name="computationItem">
        /// The associated Computation item.
        /// </param>
        protected void OnComputationOpened(CatalogItem catalogItem, ComputationItem computationItem)
        {
            // Both values are passed as the tab holds them. Either one may be null.
            this.OnComputationOpened(new ObjectEventArgs<Tuple<CatalogItem, ComputationItem>>(new Tuple<CatalogItem, ComputationItem>(catalogItem, computationItem)));
        }

        /// <summary>
        /// Raises the tab refresh notification.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected void OnTabRefreshed(ObjectEventArgs<AnalysisTab> e)
        {
            var handler = this.tabRefreshed;

            handler?.Invoke(this, e);
        }
        #endregion
    }
}
