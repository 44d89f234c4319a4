/*
 * A WPF panel for browsing a catalog that switches between two lists: a folder list and a
 * search-results list. On load it registers menu commands with a ContextMenuBuilder. Execution
 * goes to one async handler, and OnCanExecute decides whether each command is enabled, mostly by
 * whether the folder list is busy. The searchActive flag is the shared state: searching, changing
 * folder, reloading and closing a search each set it, then call RefreshMenu and UpdateVisibility
 * so command states and the visible list stay in step. Item events are forwarded to static
 * MainTabHost methods that open tabs, and ViewChanged is raised to leave the panel.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views {
    internal sealed partial class CatalogPanel : UserControl {
        private MainTabHost actions;
        /// <summary>
        /// True while the search-results list is shown in place of the folder list. It is read by
        /// UpdateVisibility, ApplyViewMode and the enable check for the file-prompt command.
        /// </summary>
        private bool searchActive;
        /// <summary>
        /// Rebuilt on every Loaded and released on every Unloaded, so a control that is loaded
        /// again starts from fresh registrations.
        /// </summary>
        public ContextMenuBuilder menu = new ContextMenuBuilder();

        /// <summary>
        /// Raised by the back button, and by the back command when the folder list has no history
        /// left.
        /// </summary>
        public event EventHandler ViewChanged;

        public CatalogPanel() {
            InitializeComponent();
        }

        public MainTabHost GetActions() {
            return this.actions;
        }

        public void SetActions(MainTabHost b) {
            this.actions = b;
        }

        public bool IsSearchActive() {
            return this.searchActive;
        }

        private void SetSearchActive(bool b) {
            this.searchActive = b;
        }

        /// <summary>
        /// The menu is built here rather than in the constructor because Window.GetWindow(this)
        /// only finds a window once the control is in a loaded visual tree.
        /// </summary>
        private void OnLoaded(object b, RoutedEventArgs d) {
            this.BuildMenu();
        }

        private void OnUnloaded(object b, RoutedEventArgs d) {
            this.menu.Release();
        }

        private void BuildMenu() {
            // Clearing first keeps a second Loaded event from registering every command twice.
            this.menu.Clear();
            // Each entry binds a command name from the resource table to a control. Only back
            // (Backspace) and refresh (F5) get key gestures.
            this.menu.Register(ResourceStrings.Get(-1197665417), this.backItem, new KeyGesture(Key.Back, ModifierKeys.None));
            this.menu.Register(ResourceStrings.Get(-1197665412), this.previewItem, null);
            this.menu.Register(ResourceStrings.Get(-1197665450), this.copyItem, null);
            this.menu.Register(ResourceStrings.Get(-1197665469), this.refreshItem, new KeyGesture(Key.F5, ModifierKeys.None));
            this.menu.Register(ResourceStrings.Get(-1197668519), this.showMenu, null);
            this.menu.Register(ResourceStrings.Get(-1197665459), this.viewModeBox, null);
            this.menu.SetWindow(Window.GetWindow(this));
            this.menu.SetEnabledHandler(new MenuEnabledHandler(this.OnCanExecute));
            // Commands are matched by comparing names with the same resource strings used at
            // registration, and a name that matches no branch does nothing.
            this.menu.SetCommandHandler(new MenuCommandHandler(async (b, args) => {
                string command = args.GetCommandName();
                if (command == ResourceStrings.Get(-1197665417)) {
                    // Back first steps through the list's own navigation history, and only when
                    // that is empty does it leave the panel. For example, after opening two
                    // subfolders, two Backs return to the start folder and a third raises
                    // ViewChanged.
                    if (this.catalogList.CanGoBack()) {
                        await this.catalogList.GoBackAsync();
                    } else {
                        this.OnViewChanged(EventArgs.Empty);
                    }
                } else if (command == ResourceStrings.Get(-1197665412)) {
                    await this.LoadPreviewAsync();
                } else if (command == ResourceStrings.Get(-1197665450)) {
                    this.PromptForFile();
                } else if (command == ResourceStrings.Get(-1197665469)) {
                    await this.catalogList.RefreshAsync();
                } else if (command == ResourceStrings.Get(-1197665459)) {
                    // Reads the combo box's current selection, so the command simply reapplies
                    // whatever the user picked.
                    this.ApplyViewMode(this.GetViewMode());
                }
            }));
            // Evaluates enabled states once right after building, so the menu matches the list's
            // current busy state.
            this.RefreshMenu();
        }

        public void RefreshMenu() {
            this.menu.UpdateCommands();
        }

        /// <summary>
        /// Back and any unrecognised command are always enabled. Every other registered command is
        /// disabled while the folder list is busy, and the file-prompt command is also disabled
        /// while search results are shown.
        /// </summary>
        private void OnCanExecute(object b, MenuEnableArgs d) {
            string e = d.GetCommandName();
            if (e == ResourceStrings.Get(-1197665417)) {
                d.SetEnabled(true);
            } else if (e == ResourceStrings.Get(-1197665412)) {
                d.SetEnabled(!this.catalogList.IsBusy());
            } else if (e == ResourceStrings.Get(-1197665450)) {
                d.SetEnabled(!this.IsSearchActive() && !this.catalogList.IsBusy());
            } else if (e == ResourceStrings.Get(-1197665469)) {
                d.SetEnabled(!this.catalogList.IsBusy());
            } else if (e == ResourceStrings.Get(-1197668519)) {
                d.SetEnabled(!this.catalogList.IsBusy());
            } else if (e == ResourceStrings.Get(-1197665459)) {
                d.SetEnabled(!this.catalogList.IsBusy());
            } else {
                d.SetEnabled(true);
            }
        }

        /// <summary>
        /// The folder list reports state changes such as becoming busy, so enablement and
        /// visibility are recomputed here.
        /// </summary>
        private void OnListStateChanged(object b, EventArgs d) {
            this.RefreshMenu();
            this.UpdateVisibility();
        }

        private void OnItemOpen(object b, ObjectEventArgs<CatalogItem> d) {
            MainTabHost.OpenCatalogItemByIdAsync(d.Object.Id);
        }

        private void OnItemOpenDefault(object b, ObjectEventArgs<CatalogItem> d) {
            MainTabHost.OpenDefaultCatalogItemAsync(d.Object.Id);
        }

        private void OnItemShowDetails(object b, ObjectEventArgs<CatalogItem> d) {
            MainTabHost.OpenCatalogItemDetailsAsync(d.Object.Id);
        }

        private void OnItemOpenComputed(object b, ObjectEventArgs<CatalogItem> d) {
            MainTabHost.OpenComputedProject(d.Object);
        }

        private void OnDatasetOpen(object b, ObjectEventArgs<CatalogItem> d) {
            this.OpenDataset(d.Object);
        }

        private void OnItemOpenWithFilters(object b, ObjectEventArgs<CatalogItem> d) {
            MainTabHost.OpenCatalogItemWithFiltersAsync(d.Object.Id, null);
        }

        private void OnItemMoved(object b, ObjectEventArgs<Tuple<CatalogItemBase, CatalogDirectory>> d) {}

        private void OnItemDeleted(object b, ObjectEventArgs<CatalogItemBase> d) {}

        private void OnFolderCreated(object b, ObjectEventArgs<CatalogDirectory> d) {}

        private void OnSearchClosed(object b, EventArgs d) {
            this.SetSearchActive(false);
            this.RefreshMenu();
            this.UpdateVisibility();
        }

        /// <summary>
        /// Leaves search mode before navigating. History is cleared first so Back does not return
        /// to folders visited before this jump.
        /// </summary>
        private async void OnFolderChanged(object b, ObjectEventArgs<Guid?> d) {
            this.SetSearchActive(false);
            this.RefreshMenu();
            this.UpdateVisibility();
            this.catalogList.ResetHistory();
            await this.catalogList.NavigateToFolderAsync(d.Object);
        }

        private void OnSearchResultOpen(object b, ObjectEventArgs<CatalogItem> d) {
            MainTabHost.OpenCatalogItemByIdAsync(d.Object.Id);
        }

        /// <summary>
        /// Only items whose Result is a DatasetResult open a viewer, and other items are ignored.
        /// An exception from the viewer is shown as a message made of a resource prefix plus the
        /// exception text.
        /// </summary>
        public void OpenDataset(CatalogItem b) {
            try {
                DatasetResult d = b.Result as DatasetResult;
                if (d != null) {
                    DatasetViewer.Open(d.FilePath, Window.GetWindow(this));
                    return;
                }
            } catch (Exception qa) {
                MessageDisplay.ShowError(ResourceStrings.Get(-1197636788) + qa.Message, Window.GetWindow(this));
            }
        }

        /// <summary>
        /// When b is true, navigation history is cleared before the refresh; when it is false,
        /// history is kept so Back still works afterwards. Being async void, callers cannot await
        /// the refresh.
        /// </summary>
        public async void ReloadCatalogAsync(bool b) {
            this.SetSearchActive(false);
            this.RefreshMenu();
            this.UpdateVisibility();
            if (b) {
                this.catalogList.ResetHistory();
            }
            await this.catalogList.RefreshAsync();
        }

        public async Task LoadPreviewAsync() {
            await this.catalogList.LoadPreviewAsync();
        }

        public void PromptForFile() {
            // A null tuple means the prompt returned nothing and no search runs. Otherwise Item1
            // is the search text and Item2 chooses whether to scope the search.
            Tuple<string, bool> b = FilePrompt.Prompt(Window.GetWindow(this));
            if (b != null) {
                this.RunSearch(b.Item1, b.Item2);
            }
        }

        private async void RunSearch(string searchText, bool useTopLevel) {
            // A null scope means an unscoped search. When scoping is requested and the list has no
            // current folder id (for example at the root), the server's top-level directory id is
            // used instead.
            Guid? e = null;
            if (useTopLevel) {
                e = ((this.catalogList.GetCurrentFolderId() != null) ? this.catalogList.GetCurrentFolderId() : new Guid?(ExtendedMorphServerApiClient.SearchOptions.TopLevelDirectory));
            }
            List<CatalogSearchResult> catalogSearchResults = await CatalogService.SearchAsync(searchText, e, Window.GetWindow(this));
            // A null result leaves the panel in its current view. An empty result still switches
            // to search mode, but the results list is given null instead of an empty list.
            if (catalogSearchResults != null) {
                if (catalogSearchResults.Count == 0) {
                    this.ShowSearchResults(null);
                } else {
                    this.ShowSearchResults(catalogSearchResults);
                }
            }
        }

        private void ShowSearchResults(List<CatalogSearchResult> b) {
            // The flag is set before the menu and visibility updates because both read it. The
            // results are filled last, once the list is visible.
            this.SetSearchActive(true);
            this.RefreshMenu();
            this.UpdateVisibility();
            this.searchResults.ShowResults(b);
        }

        private void OnBackClick(object b, RoutedEventArgs d) {
            this.OnViewChanged(EventArgs.Empty);
        }

        private async void OnRefreshClick(object b, RoutedEventArgs d) {
            await this.catalogList.RefreshAsync();
        }

        /// <summary>
        /// Exactly one of the two lists is visible at a time, chosen by the search flag.
        /// </summary>
        private void UpdateVisibility() {
            WpfUtil.SetVisibility(this.IsSearchActive(), new UIElement[] {
                this.searchResults
            });
            WpfUtil.SetVisibility(!this.IsSearchActive(), new UIElement[] {
                this.catalogList
            });
        }

        /// <summary>
        /// The mode is set on both lists so the hidden one is not stale when shown later. Only the
        /// visible list reloads: search results redraw locally, while the folder list refetches.
        /// </summary>
        private async void ApplyViewMode(CatalogViewMode b) {
            this.catalogList.SetViewMode(b);
            this.searchResults.SetViewMode(b);
            if (this.IsSearchActive()) {
                this.searchResults.Refresh();
            } else {
                await this.catalogList.RefreshAsync();
            }
        }

        public CatalogViewMode GetViewMode() {
            return this.viewModeBox.SelectedEnumValue<CatalogViewMode>();
        }

        /// <summary>
        /// Initialize puts the combo box on the given mode before it is applied, so a later
        /// view-mode command reads the same value back.
        /// </summary>
        public void SetViewMode(CatalogViewMode b) {
            this.viewModeBox.Initialize<CatalogViewMode>(b, null);
            this.ApplyViewMode(b);
        }

        private void OnShowDashboardsClick(object b, RoutedEventArgs d) {
            this.OpenResultType(CatalogResultType.Dashboard, this.catalogList.GetCurrentFolderId());
        }

        private void OnShowWorkflowsClick(object b, RoutedEventArgs d) {
            this.OpenResultType(CatalogResultType.Workflow, this.catalogList.GetCurrentFolderId());
        }

        private void OnShowProjectsClick(object b, RoutedEventArgs d) {
            this.OpenResultType(CatalogResultType.Project, this.catalogList.GetCurrentFolderId());
        }

        private void OnShowFavouritesClick(object b, RoutedEventArgs d) {
            this.OpenResultType(CatalogResultType.Favourite, this.catalogList.GetCurrentFolderId());
        }

        private void OnShowSharedClick(object b, RoutedEventArgs d) {
            this.OpenResultType(CatalogResultType.Shared, this.catalogList.GetCurrentFolderId());
        }

        private void OnShowDatasetsClick(object b, RoutedEventArgs d) {
            this.OpenResultType(CatalogResultType.Dataset, this.catalogList.GetCurrentFolderId());
        }

        private void OnShowQueriesClick(object b, RoutedEventArgs d) {
            this.OpenResultType(CatalogResultType.Query, this.catalogList.GetCurrentFolderId());
        }

        private void OnShowReportsClick(object b, RoutedEventArgs d) {
            this.OpenResultType(CatalogResultType.Report, this.catalogList.GetCurrentFolderId());
        }

        private void OnShowTrashClick(object b, RoutedEventArgs d) {
            this.OpenResultType(CatalogResultType.Trash, this.catalogList.GetCurrentFolderId());
        }

        private void OnShowTagsClick(object b, RoutedEventArgs d) {
            this.OpenResultType(CatalogResultType.Tag, this.catalogList.GetCurrentFolderId());
        }

        private void OnShowHistoryClick(object b, RoutedEventArgs d) {
            this.OpenResultType(CatalogResultType.History, this.catalogList.GetCurrentFolderId());
        }

        private void OnShowExportsClick(object b, RoutedEventArgs d) {
            this.OpenResultType(CatalogResultType.Export, this.catalogList.GetCurrentFolderId());
        }

        /// <summary>
        /// Each Show*Click button passes its result type with the current folder id, which may be
        /// null at the root.
        /// </summary>
        private void OpenResultType(CatalogResultType b, Guid? d) {
            MainTabHost.OpenCatalogItem(b, d);
        }

        /// <summary>
        /// The null-conditional invoke makes raising the event with no subscribers a no-op.
        /// </summary>
        protected void OnViewChanged(EventArgs b) {
            this.ViewChanged?.Invoke(this, b);
        }
    }
}
