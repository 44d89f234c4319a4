/*
 * A WPF user control for a catalog browser page that routes named commands and control events to
 * its inner browser `client`, its `previewPanel` and its `resultsView`. On Loaded,
 * RegisterCommands fills the ShortcutManager in a fixed order: reset, bind names to toolbar
 * elements and a Back key gesture, set the host window, attach the can-execute and trigger
 * handlers, then refresh. On Unloaded, the manager is cleared, so registration repeats each time
 * the page is loaded. The private showingResults flag chooses which of `resultsView` or `client`
 * is visible, and it also feeds the can-execute answers. Item requests are passed to static
 * MainTabsControl methods, and closing is reported through CloseRequested.
 */
namespace Views {
    internal sealed partial class CatalogPage : System.Windows.Controls.UserControl {
        /// <summary>
        /// Holds the MainTabsControl given to SetCatalogService; in this class it is only read back
        /// by GetCatalogService.
        /// </summary>
        private MainTabsControl mainTabs;
        /// <summary>
        /// True while search results are shown instead of the folder view; set by ShowResults and
        /// cleared by navigation, reload and OnResultsClosed.
        /// </summary>
        private bool showingResults;
        /// <summary>
        /// Public and created with the page; RegisterCommands and OnUnloaded reset and clear it, so
        /// it holds bindings only while the page is loaded.
        /// </summary>
        public ShortcutManager commandManager = new ShortcutManager();
        public CatalogPage() {
            this.InitializeComponent();
            // The preview panel starts with its action hidden.
            this.previewPanel.HideAction();
        }
        public MainTabsControl GetCatalogService() {
            return this.mainTabs;
        }
        public void SetCatalogService(MainTabsControl b) {
            this.mainTabs = b;
        }
        public bool IsShowingResults() {
            return this.showingResults;
        }
        private void SetShowingResults(bool b) {
            this.showingResults = b;
        }
        private void OnLoaded(object b, System.Windows.RoutedEventArgs d) {
            this.RegisterCommands();
        }
        private void OnUnloaded(object b, System.Windows.RoutedEventArgs d) {
            // Drops this page's registrations so a later Loaded can register them again without
            // duplicates.
            this.commandManager.Clear3();
        }
        private void RegisterCommands() {
            // Reset comes first so that a second load does not stack a second set of bindings on
            // top of the first.
            this.commandManager.Reset();
            this.commandManager.Register(ResourceStrings.ResolveString(548612876), this.backButton, null);
            this.commandManager.Register(ResourceStrings.ResolveString(548655516), this.forwardButton, null);
            this.commandManager.Register(ResourceStrings.ResolveString(548655591), this.upButton, null);
            this.commandManager.Register(ResourceStrings.ResolveString(548665989), this.searchButton, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F5));
            this.commandManager.Register(ResourceStrings.ResolveString(548665971), this.treeView, null);
            this.commandManager.Register(ResourceStrings.ResolveString(548655544), this.viewModeComboBox, null);
            this.commandManager.Register(ResourceStrings.ResolveString(548666098), this.newButton, null);
            this.commandManager.Register(ResourceStrings.ResolveString(548666081), this.editButton, null);
            this.commandManager.Register(ResourceStrings.ResolveString(548666002), this.deleteButton, null);
            // This command has no element, only the Back key gesture, so it can be raised only
            // from the keyboard.
            this.commandManager.Register(ResourceStrings.ResolveString(548655494), new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Back));
            // The host is the window that contains the page, which is only known once the page is
            // loaded; that is why registration runs from OnLoaded and not from the constructor.
            this.commandManager.SetHostElement(System.Windows.Window.GetWindow(this));
            this.commandManager.AddDiagramRequestedHandler(new CanExecuteHandler(this.OnCanExecute));
            // Dispatches on the triggered command's name. The name bound to a control does not
            // match the control's own name: `backButton` raises CloseRequested, `forwardButton`
            // runs LoadAsync, `upButton` opens the search prompt, `newButton` and `editButton`
            // navigate back and up, and `deleteButton` browses from the preview panel. The
            // `treeView` name has no branch, so triggering it does nothing.
            this.commandManager.AddTriggeredHandler(async (object b, NamedValueEventArgs d) => {
                string e = d.GetName();
                if (e == ResourceStrings.ResolveString(548612876)) {
                    this.OnCloseRequested(System.EventArgs.Empty);
                } else if (e == ResourceStrings.ResolveString(548655516)) {
                    await this.LoadAsync();
                } else if (e == ResourceStrings.ResolveString(548655591)) {
                    this.OpenSelectedItem();
                } else if (e == ResourceStrings.ResolveString(548665989)) {
                    await this.client.LoadContentAsync();
                } else if (e == ResourceStrings.ResolveString(548655544)) {
                    this.ApplyViewMode(this.GetViewMode());
                } else if (e == ResourceStrings.ResolveString(548666098)) {
                    await this.client.NavigateBackAsync();
                } else if (e == ResourceStrings.ResolveString(548666081)) {
                    await this.client.NavigateUpAsync();
                } else if (e == ResourceStrings.ResolveString(548666002)) {
                    // Navigation happens only when TryBrowse succeeds, and the target is the
                    // directory the preview panel holds at that point.
                    if (this.previewPanel.TryBrowse()) {
                        await this.client.NavigateToAsync(this.previewPanel.GetDirectory());
                    }
                } else if (e == ResourceStrings.ResolveString(548655494)) {
                    // Back key: step back in the browser history when that is possible, otherwise
                    // close the page; with no history, one press closes it.
                    if (this.client.CanNavigateBack()) {
                        await this.client.NavigateBackAsync();
                    } else {
                        this.OnCloseRequested(System.EventArgs.Empty);
                    }
                }
            }
            );
            // Query every command once right away, so the controls start with states that match
            // the current browser.
            this.RefreshCommands();
        }
        public void RefreshCommands() {
            // Every state change (directory, results shown or closed, navigation, reload) calls
            // this, so the answers from OnCanExecute stay current.
            this.commandManager.RequestAll();
        }
        /// <summary>
        /// Answers each command's query by setting the flag on the args according to the command
        /// name. The close and Back-key commands are always true, and so is any unknown name. Most
        /// others are false while `client` reports an active filter. For example, `upButton`'s
        /// command is true only when no results are shown and no filter is active. `newButton` and
        /// `editButton` follow the browser's back and up availability.
        /// </summary>
        private void OnCanExecute(object b, StatusEventArgs d) {
            string e = d.GetMessage();
            if (e == ResourceStrings.ResolveString(548612876) || e == ResourceStrings.ResolveString(548655494)) {
                d.SetIsHandled(true);
            } else if (e == ResourceStrings.ResolveString(548655516)) {
                d.SetIsHandled(!this.client.IsFilterActive());
            } else if (e == ResourceStrings.ResolveString(548655591)) {
                d.SetIsHandled(!this.IsShowingResults() && !this.client.IsFilterActive());
            } else if (e == ResourceStrings.ResolveString(548665989)
                || e == ResourceStrings.ResolveString(548665971)
                || e == ResourceStrings.ResolveString(548655544)) {
                d.SetIsHandled(!this.client.IsFilterActive());
            } else if (e == ResourceStrings.ResolveString(548666098)) {
                d.SetIsHandled(this.client.CanNavigateBack());
            } else if (e == ResourceStrings.ResolveString(548666081)) {
                d.SetIsHandled(this.client.CanNavigateUp());
            } else if (e == ResourceStrings.ResolveString(548666002)) {
                d.SetIsHandled(this.client.IsNotFiltering());
            } else {
                d.SetIsHandled(true);
            }
        }
        /// <summary>
        /// Browser state drives both the command answers and which view is shown, so both are
        /// refreshed together.
        /// </summary>
        private void OnBrowserStateChanged(object b, System.EventArgs d) {
            this.RefreshCommands();
            this.UpdateVisibility();
        }
        /// <summary>
        /// Opens the item through the static MainTabsControl method using only the item's Id; the
        /// mainTabs field is not used.
        /// </summary>
        private void OnItemOpenRequested(object b, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> d) {
            MainTabsControl.OpenItemByIdAsync(d.Object.Id);
        }
        private void OnItemWindowRequested(object b, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> d) {
            MainTabsControl.OpenItemWindowAsync(d.Object.Id);
        }
        private void OnFileManagerItemRequested(object b, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> d) {
            MainTabsControl.OpenFileManagerItemAsync(d.Object.Id);
        }
        private void OnServerProjectRequested(object b, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> d) {
            MainTabsControl.OpenServerProject(d.Object);
        }
        private void OnDatasetRequested(object b, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> d) {
            this.OpenDataset(d.Object);
        }
        /// <summary>
        /// Passes null as the second argument.
        /// </summary>
        private void OnCatalogResultRequested(object b, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> d) {
            MainTabsControl.OpenCatalogResultAsync(d.Object.Id, null);
        }
        private void OnItemMoved(object b, Morph.CSContracts.ObjectEventArgs<System.Tuple<Morph.CSContracts.Catalog.CatalogItemBase, Morph.CSContracts.Catalog.CatalogDirectory>> d) {
        }
        private void OnItemDeleted(object b, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItemBase> d) {
        }
        private void OnDirectoryChanged(object b, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogDirectory> d) {
            // Keep the preview panel's directory in step with the browser, because the
            // `deleteButton` command later navigates to that directory.
            this.previewPanel.SetDirectory(d.Object);
            this.RefreshCommands();
            this.UpdateVisibility();
        }
        private void OnResultsClosed(object b, System.EventArgs d) {
            this.SetShowingResults(false);
            this.RefreshCommands();
            this.UpdateVisibility();
        }
        /// <summary>
        /// Leaves results mode before navigating and clears the current view before loading the
        /// target. The Guid? is passed through unchanged, including null.
        /// </summary>
        private async void OnNavigateRequested(object b, Morph.CSContracts.ObjectEventArgs<System.Guid?> d) {
            this.SetShowingResults(false);
            this.RefreshCommands();
            this.UpdateVisibility();
            this.client.ClearView();
            await this.client.NavigateToAsync(d.Object);
        }
        private void OnItemActivated(object b, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> d) {
            MainTabsControl.OpenItemByIdAsync(d.Object.Id);
        }
        /// <summary>
        /// Only items whose Result is a DatasetResult are opened, read-only, over the containing
        /// window; any other item is ignored without a message. An exception is shown as an error
        /// whose text is the resolved prefix followed by the exception message.
        /// </summary>
        public void OpenDataset(Morph.CSContracts.Catalog.CatalogItem b) {
            try {
                Morph.CSContracts.Catalog.Results.DatasetResult c = b.Result as Morph.CSContracts.Catalog.Results.DatasetResult;
                if (c != null) {
                    DatasetEditorWindow.ViewFileReadOnly(c.FilePath, System.Windows.Window.GetWindow(this));
                }
            } catch (System.Exception e) {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548633366) + e.Message, System.Windows.Window.GetWindow(this));
            }
        }
        /// <summary>
        /// Always returns to the folder view before loading. A true argument also clears the
        /// current view first, so the content is reloaded from an empty view.
        /// </summary>
        public async void ReloadAsync(bool b) {
            this.SetShowingResults(false);
            this.RefreshCommands();
            this.UpdateVisibility();
            if (b) {
                this.client.ClearView();
            }
            await this.client.LoadContentAsync();
        }
        public async System.Threading.Tasks.Task LoadAsync() {
            await this.client.CreateFolderAsync();
        }
        /// <summary>
        /// Prompts for search input; a null answer, presumably from a cancel, does nothing.
        /// Otherwise the text and the flag go to SearchAsync.
        /// </summary>
        public void OpenSelectedItem() {
            System.Tuple<string, bool> b = SearchAndReplaceDialog.Prompt(System.Windows.Window.GetWindow(this));
            if (b != null) {
                this.SearchAsync(b.Item1, b.Item2);
            }
        }
        private async void SearchAsync(string b, bool d) {
            // The flag chooses the search scope. When it is false, the scope is null. When it is
            // true, the scope is the current folder id, or SearchOptions.TopLevelDirectory if
            // there is no current folder. For example, (text, true) with no folder open searches
            // from TopLevelDirectory.
            System.Collections.Generic.List<Morph.CSContracts.Catalog.CatalogSearchResult> c = await CatalogOperations.SearchRecordsAsync(b, d ? (this.client.CurrentFolderId() == null ? new System.Nullable<System.Guid>(Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerApiClient.SearchOptions.TopLevelDirectory) : this.client.CurrentFolderId()) : default(System.Nullable<System.Guid>), System.Windows.Window.GetWindow(this), null);
            // A null list ends the search without leaving the current view.
            if (c == null) {
                return;
            }

            // An empty result still switches to the results view, but SetResults receives null
            // rather than the empty list.
            if (c.Count == 0) {
                this.ShowResults(null);
            } else {
                this.ShowResults(c);
            }

        }
        /// <summary>
        /// Sets the flag before refreshing, so the command answers and the view swap both see
        /// results mode; the data is assigned last.
        /// </summary>
        private void ShowResults(System.Collections.Generic.List<Morph.CSContracts.Catalog.CatalogSearchResult> b) {
            this.SetShowingResults(true);
            this.RefreshCommands();
            this.UpdateVisibility();
            this.resultsView.SetResults(b);
        }
        private void OnCloseClick(object b, System.Windows.RoutedEventArgs d) {
            this.OnCloseRequested(System.EventArgs.Empty);
        }
        private async void OnRefreshClick(object b, System.Windows.RoutedEventArgs d) {
            await this.client.LoadContentAsync();
        }
        /// <summary>
        /// The two views are mutually exclusive: exactly one of `resultsView` and `client` is
        /// visible, depending on showingResults.
        /// </summary>
        private void UpdateVisibility() {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.IsShowingResults(), this.resultsView);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!this.IsShowingResults(), new System.Windows.UIElement[] { this.client });
        }
        /// <summary>
        /// Both views get the mode so that switching between them keeps one mode, but only the
        /// visible one is reloaded.
        /// </summary>
        private async void ApplyViewMode(Morph.CatalogViewMode b) {
            this.client.SetViewMode(b);
            this.resultsView.SetViewMode(b);
            if (this.IsShowingResults()) {
                this.resultsView.Reload();
            } else {
                await this.client.LoadContentAsync();
            }
        }
        public Morph.CatalogViewMode GetViewMode() {
            // The current mode comes from the combo box selection, which is what the view-mode
            // command applies.
            return this.viewModeComboBox.SelectedEnumValue< Morph.CatalogViewMode>();
        }
        public void SetViewMode(Morph.CatalogViewMode b) {
            // Sets the combo box, then applies the mode directly so both views and the visible
            // content follow it.
            this.viewModeComboBox.Initialize(b, null);
            this.ApplyViewMode(b);
        }
        private void OnNewConnectionClick(object b, System.Windows.RoutedEventArgs d) {
            // Each New…Click handler passes the current folder id, which may be null, as the
            // second argument of CreateItem, with only the item type differing.
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.Connection, this.client.CurrentFolderId());
        }
        private void OnNewCollectionClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.Collection, this.client.CurrentFolderId());
        }
        private void OnNewControllerClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.Controller, this.client.CurrentFolderId());
        }
        private void OnNewFileWatcherClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.FileWatcher, this.client.CurrentFolderId());
        }
        private void OnNewDataDriverClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.DataDriver, this.client.CurrentFolderId());
        }
        private void OnNewFolderClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.Folder, this.client.CurrentFolderId());
        }
        private void OnNewFileTypeClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.FileType, this.client.CurrentFolderId());
        }
        private void OnNewGlossaryClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.Glossary, this.client.CurrentFolderId());
        }
        private void OnNewDashboardClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.Dashboard, this.client.CurrentFolderId());
        }
        private void OnNewMailboxClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.Mailbox, this.client.CurrentFolderId());
        }
        private void OnNewReportClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.Report, this.client.CurrentFolderId());
        }
        private void OnNewAiModelClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.AiModel, this.client.CurrentFolderId());
        }
        private void OnNewAiAgentClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.AiAgent, this.client.CurrentFolderId());
        }
        private void OnNewDataExportClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.DataExport, this.client.CurrentFolderId());
        }
        private void OnNewFileCopyProfileClick(object b, System.Windows.RoutedEventArgs d) {
            this.CreateItem(Morph.CSContracts.Catalog.CatalogResultType.FileCopyProfile, this.client.CurrentFolderId());
        }
        /// <summary>
        /// Hands the type and folder id straight to the static
        /// MainTabsControl.CreateNewCatalogItem.
        /// </summary>
        private void CreateItem(Morph.CSContracts.Catalog.CatalogResultType b, System.Guid? d) {
            MainTabsControl.CreateNewCatalogItem(b, d);
        }
        /// <summary>
        /// Raised by the close command, the Back key when no back step is possible, and the close
        /// button.
        /// </summary>
        public event System.EventHandler CloseRequested;
        protected void OnCloseRequested(System.EventArgs b) {
            // With no subscribers, the request is ignored.
            if ((this.CloseRequested != null)) {
                this.CloseRequested(this, b);
            }
        }
    }
}
