/*
 * Code-behind for a tabbed user control that switches between a start screen and a project
 * workspace. The constructor wires the panel to its ShellController, start screen, project view,
 * workspace and filter registry, and subscribes to app-wide events so that session, connection,
 * computation and recent-file changes refresh the start screen. The public methods resolve file
 * paths, catalog items and computations, select the workspace tab and load the result into the
 * project view. A change of tab swaps row heights, visibility, the app bar and access keys, and
 * moves the controller between its app state and compute state. Commands are matched by their Name
 * string, and only the close command does any work.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace AnalysisPanels
{
    internal sealed partial class ShellPanel : UserControl, ICommandBindingsProvider
    {
        /// <summary>
        /// Static, so the command and its input gestures are shared by every ShellPanel instance.
        /// The handlers below tell commands apart by Name.
        /// </summary>
        public static RoutedCommand RefreshCommand = new RoutedCommand("ExecuteCloseCommand", typeof(ShellPanel));

        private MainWindow _mainWindow;
        /// <summary>
        /// Created once in the constructor and read back through GetController by Hide and by the
        /// tab-selection handler.
        /// </summary>
        private ShellController _state;

        #region Properties

        public MainWindow MainWindow
        {
            get { return _mainWindow; }
            set { _mainWindow = value; }
        }

        public ShellController GetController()
        {
            return _state;
        }

        private void SetController(ShellController controller)
        {
            _state = controller;
        }

        public Guid? GetSelectedCatalogId()
        {
            // Reads the selection from the start screen's catalog control, not from the workspace.
            return StartScreen.CatalogControl.Selection.GetSelectedId();
        }

        #endregion

        #region Constructors

        public ShellPanel()
        {
            InitializeComponent();

            #region CommandBindings

            InitializeCommands();

            #endregion

            // The controller is created with this panel before the child controls are linked.
            SetController(new ShellController(this));

            // Links the start screen back to this panel, attaches the project view to the shell,
            // and places that project view in the workspace.
            StartScreen.AppControl = this;
            Project.AttachShell(this);
            Workspace.AttachProjectView(Project);

            // The filter registry asks this panel whether a path is selectable, and the panel in
            // turn asks the project view.
            FilterRegistry.SetSelectableFilter(IsItemSelectable);

            // PropertyChangedEventManager registers a weak handler that is filtered to the
            // "ConnectedToServer" property, so AppState does not keep the panel alive.
            PropertyChangedEventManager.AddHandler(AppState.GetInstance(), (o, e) =>
            {
                switch (MainWindow.AppMode)
                {
                    case AppMode.Explorer:
                        var state = AppState.GetInstance().State;
                        break;
                }
            }, "ConnectedToServer");

            // Computation reloads reach ShellPropertyChanged, which acts only in Explorer mode.
            AppState.GetInstance().ComputationsReloaded += ShellPropertyChanged;

            AppEvents.AddSessionChangedHandler(SessionChanged);
            AppEvents.AddConnectionChangedHandler(ConnectionChanged);

            // Any change to the recent-files list rebuilds the start screen's recent section.
            AppContext.GetRecentFiles().AddChangedHandler((o, e) => StartScreen.RefreshRecent());
        }

        #endregion

        private void ShellPropertyChanged()
        {
            if (MainWindow.AppMode != AppMode.Explorer)
                return;

            // The refresh is queued on this control's dispatcher at Background priority, so it
            // runs on the UI thread after higher-priority work.
            Dispatcher.BeginInvoke(new Action(() => StartScreen.RefreshComputations()), DispatcherPriority.Background);
        }

        #region Public methods

        public void ShowStartScreen()
        {
            MainTabs.SelectedItem = StartTab;
        }

        public void OpenHelp()
        {
            Global.OpenHelp();
        }

        public void Hide()
        {
            // Hide changes no visibility; it only moves the controller back to its app state.
            GetController().SetAppState();
        }

        public void ShowCatalogItem(CatalogItem item, Dataset dataset, AnalysisView analysisView)
        {
            // Each Show method follows the same order: it selects the workspace tab and focuses
            // the workspace before the project view loads the content.
            MainTabs.SelectedItem = WorkspaceTab;
            Workspace.Focus();
            Project.OpenProject(item, dataset, analysisView);
        }

        public void ShowComputationItem(ComputationItem computation, string sourcePath)
        {
            MainTabs.SelectedItem = WorkspaceTab;
            Workspace.Focus();
            Project.LoadProject(computation, sourcePath);
        }

        public void ShowFile(string filePath)
        {
            MainTabs.SelectedItem = WorkspaceTab;
            Workspace.Focus();
            Project.OpenProjectFromLocalCatalogFile(filePath);
        }

        public void ShowFileWithAnalysis(string filePath, Dataset dataset, AnalysisView analysisView)
        {
            MainTabs.SelectedItem = WorkspaceTab;
            Workspace.Focus();
            Project.LoadAnalysisOrComputationItem(filePath, dataset, analysisView);
        }

        public void OpenProject(string filePath)
        {
            // The owner is the window that hosts this panel, not the AppContext main window.
            ProjectFileOpener.Open(filePath, null, false, string.Empty, null, null, Window.GetWindow(this));
        }

        public void OpenPath(string filePath)
        {
            // An empty path opens a file dialog; if there is still no path afterwards, nothing
            // happens.
            if (string.IsNullOrEmpty(filePath))
                filePath = Dialogs.ShowOpenFileDialog("Title.OpenFile", StringResources.GetString(930955953), StringResources.GetString(931095939), null, true, Window.GetWindow(this));
            if (!string.IsNullOrEmpty(filePath))
            {
                // After the shortcut is resolved, the extension is compared case-insensitively. A
                // file match is recorded as LocalFile and shown in the workspace, a project match
                // is recorded as LocalProject and opened through ProjectFileOpener, and any other
                // extension is neither recorded nor opened.
                filePath = ShortcutHelper.ResolveShortcut(filePath);

                var ext = FileSystemUtil.SafeGetExtension(filePath);
                if (StringUtil.AreStringsEqualCaseInsensitive(ext, StringResources.GetString(930955953)))
                {
                    AppContext.GetRecentFiles().Add(new OpenRequest(OpenSource.LocalFile, filePath));
                    ShowFile(filePath);
                }
                else if (StringUtil.AreStringsEqualCaseInsensitive(ext, StringResources.GetString(930981786)))
                {
                    AppContext.GetRecentFiles().Add(new OpenRequest(OpenSource.LocalProject, filePath));
                    OpenProject(filePath);
                }
            }
        }

        public void OpenWorkflowProject(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                // Exceptions from resolving or loading go to Global.HandleException instead of
                // reaching the caller.
                try
                {
                    filePath = ShortcutHelper.ResolveShortcut(filePath);
                    // Only a project extension switches to the workflow editor. The editor's start
                    // screen is hidden before the project loads.
                    if (!string.IsNullOrEmpty(filePath) && StringUtil.AreStringsEqualCaseInsensitive(FileSystemUtil.SafeGetExtension(filePath), StringResources.GetString(930981786)))
                    {
                        MainWindow.AppMode = AppMode.WorkflowEditor;

                        MainWindow.WorkflowAppControl.HideStartScreen(true);
                        MainWindow.WorkflowAppControl.LoadProject(filePath, true);
                    }
                }
                catch (Exception ex)
                {
                    Global.HandleException(ex, null, null);
                }
            }
        }

        public void OpenDroppedFile(string folderPath)
        {
            try
            {
                folderPath = ShortcutHelper.ResolveShortcut(folderPath);

                // HandleFilesDrop takes a list, so the single resolved path is wrapped in a
                // one-element array. Only a file extension match switches modes.
                string[] paths = new string[] { folderPath };

                if (StringUtil.AreStringsEqualCaseInsensitive(FileSystemUtil.SafeGetExtension(folderPath), StringResources.GetString(930955953)))
                {
                    MainWindow.AppMode = AppMode.WorkflowEditor;

                    MainWindow.WorkflowAppControl.HideStartScreen(true);
                    MainWindow.WorkflowAppControl.HandleFilesDrop(paths, null);
                }
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }

        }

        public async void OpenPathAsync(string filePath)
        {
            // The picker starts with an empty initial value. Its result goes to
            // ShowFileWithAnalysis without any extension check.
            if (string.IsNullOrEmpty(filePath))
                filePath = await PathPicker.PickFileAsync(string.Empty, null);

            if (!string.IsNullOrEmpty(filePath))
                ShowFileWithAnalysis(filePath, null, null);
        }
        #endregion

        #region Event handlers

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            // The start screen is initialized before its recent list is filled, and this runs only
            // once the control has loaded.
            ControlUtil.Prepare(AboutTab);
            ControlUtil.Prepare(Workspace);
            StartScreen.Initialize();
            StartScreen.RefreshRecent();
        }

        private void SessionChanged(object sender, EventArgs e)
        {
            // A session change first updates which start screen controls are enabled and then
            // refreshes with false; a connection change refreshes with true.
            StartScreen.SetAvailabilityOfControls();
            StartScreen.Refresh(false);
        }

        private void ConnectionChanged(object sender, EventArgs e)
        {
            StartScreen.Refresh(true);
        }

        private void OperationStatusChange(object sender, EventArgs e)
        {
            StartScreen.RefreshComputations();
        }

        private void ComputedItemSingleClick(object sender, ObjectEventArgs<Tuple<CatalogItem, ComputationItem>> e)
        {
            // Item2 carries the computation; its entry is discarded from the start screen before
            // the project view is asked to leave a computation-only preview.
            var computed = e.Object.Item2;
            if (computed != null)
            {
                StartScreen.DiscardComputation(computed.ComputationId);
            }

            if (!Project.ReturnFromComputationOnlyPreview())
            {
                ShowStartScreen();
            }
        }

        private void MainTabsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored, leaving the layout unchanged.
            if (MainTabs.SelectedItem == null)
                return;

            if (MainTabs.SelectedItem == StartTab)
            {
                MainWindow.ShowAppBar();
                MainTabs.GiveAccessKeysToButtons();
                // The start tab collapses the workspace row to 0 and lets the start row take the
                // remaining space.
                WorkspaceRow.Height = new GridLength(0);
                StartRow.Height = new GridLength(1, GridUnitType.Star);
                WpfUtil.SetVisibility(true, StartScreen);
                WpfUtil.SetVisibility(false, Project);

                GetController().SetAppState();
            }
            else
            {
                Workspace.RemoveEventHandlers();
                MainWindow.HideAppBar();
                MainTabs.RemoveAccessKeysFromButtons();
                // Any other tab fixes the start row at 100 device-independent units and gives the
                // rest to the workspace, after the workspace's event handlers are removed.
                StartRow.Height = new GridLength(100);
                WorkspaceRow.Height = new GridLength(1, GridUnitType.Star);
                WpfUtil.SetVisibility(false, StartScreen);
                WpfUtil.SetVisibility(true, Project);

                GetController().SetComputeState();
            }
        }

        #endregion

        #region Command handling

        private void InitializeCommands()
        {
            RefreshCommand.InputGestures.Add(new KeyGesture(Key.F5));
        }

        private void ExecuteExecutedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteCommand(((RoutedCommand)e.Command).Name);
        }

        private void ExecuteCloseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Before initialization finishes, CanExecute keeps its default of false. After that,
            // only the close command depends on Project.CanCloseApp, and every other command is
            // enabled.
            if (!IsInitialized)
                return;

            if (((RoutedCommand)e.Command).Name == "ExecuteCloseCommand")
                e.CanExecute = Project.CanCloseApp();
            else
                e.CanExecute = true;
        }

        public void ExecuteCommand(string localizationCommand)
        {
            // Any name other than the close command is ignored. The workspace tab is selected
            // before the project is asked to close.
            if (localizationCommand == "ExecuteCloseCommand")
            {
                MainTabs.SelectedItem = WorkspaceTab;
                Project.CloseClicked();
            }
        }

        /// <summary>
        /// The explicit implementation exposes this control's own CommandBindings to the provider
        /// interface.
        /// </summary>
        CommandBindingCollection ICommandBindingsProvider.GetCommandBindings()
        {
            return CommandBindings;
        }

        #endregion

        #region View mode

        public void LoadViewMode()
        {
            // The view mode is kept in the settings, and the project view's state is restored and
            // saved together with it.
            StartScreen.ViewMode = AppContext.GetSettings().ViewMode;
            Project.RestoreState();
        }

        public void SaveViewMode()
        {
            AppContext.GetSettings().ViewMode = StartScreen.ViewMode;
            Project.SaveState();
        }

        #endregion

        private bool IsItemSelectable(string path)
        {
            return Project.IsItemSelectable(path);
        }
    }
}
