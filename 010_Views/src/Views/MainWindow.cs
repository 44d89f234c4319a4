/*
 * Main application window: it links the workspace and editor panel, owns the routed commands and
 * their key gestures, and runs the project lifecycle of new, open, import, save and
 * confirm-before-discard. Every command goes through OnCommandCanExecute and OnCommandExecuted,
 * which match the RoutedCommand's Name string. Execution first lets the editor panel apply or
 * finish its pending edit, then dispatches to Workspace, EditorPanel or a dialog service, then
 * asks WPF to requery commands and refreshes the status bar. Mode tabs switch the workspace's
 * editing mode and the maximized layout, and floating windows are hidden or shown after a short
 * thread-pool delay marshalled back through the Dispatcher. The title, mode buttons and status bar
 * are recomputed from the workspace's current project and selection after most state changes.
 * Several fields carry state between calls: contentMaximized, previousTabIndex, deferAutoRun,
 * saveIndicatorCancelled and inputDisabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Services;

namespace Views
{
    internal sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Created in OnWindowLoaded and disposed in OnClosing, so it is null from construction
        /// until the window has loaded.
        /// </summary>
        private ClipboardMonitor clipboardMonitor;
        /// <summary>
        /// Last ModeTabs index that was accepted; OnModeTabsSelectionChanged returns to it when the
        /// editor panel refuses to finish its current edit.
        /// </summary>
        private int previousTabIndex;
        /// <summary>
        /// Set to false when a delayed indicator starts waiting and to true by CancelSaveIndicator;
        /// it is read after the 500 ms delay, so a save that ends sooner never shows the indicator.
        /// </summary>
        private bool saveIndicatorCancelled;
        /// <summary>
        /// Built in InitializeRecentMenus from the constructor; LoadProject and SaveProject add
        /// non-temporary paths to it, and a failed load removes its path.
        /// </summary>
        internal RecentItemsList recentFilesMenu;
        /// <summary>
        /// Set together with IsHitTestVisible being false; that property only stops mouse hit
        /// testing, so OnPreviewKeyDown reads this flag to swallow keyboard input as well.
        /// </summary>
        private bool inputDisabled;
        /// <summary>
        /// Guards MaximizeContent and RestoreLayout so that each changes the grid rows only on a
        /// real change of state; OnModeTabsSelectionChanged also reads it to decide whether
        /// floating windows are hidden.
        /// </summary>
        private bool contentMaximized;
        /// <summary>
        /// True only while OpenFile's LoadProject call runs with runAfterOpen set; LoadProject then
        /// skips auto-run, and OpenFile starts it itself after the onOpened callback has applied
        /// startup parameters.
        /// </summary>
        private bool deferAutoRun;
        /// <summary>
        /// One ToolTip instance shared by every toolbar button that has command help;
        /// OnToolTipOpening rewrites its Content for whichever button is about to show it.
        /// </summary>
        private ToolTip commandToolTip = new ToolTip();

        /// <summary>
        /// The switches in OnCommandCanExecute and OnCommandExecuted match each command by the Name
        /// string given here, not by the field, so the string decides which case enables and runs
        /// it. For example, UndoCommand is named COMMAND_ZOOM_IN, which is enabled by
        /// Workspace.CanUndo and runs UseFirstInput. A name with no case is always enabled, and the
        /// execute switch does nothing for it.
        /// </summary>
        public static RoutedCommand ToggleAutoRunCommand = new RoutedCommand("COMMAND_AUTORUN", typeof(MainWindow));
        public static RoutedCommand RunCommand = new RoutedCommand("COMMAND_VALIDATE", typeof(MainWindow));
        public static RoutedCommand DebugCommand = new RoutedCommand("COMMAND_VALIDATE_SOLVER", typeof(MainWindow));
        public static RoutedCommand ExportCommand = new RoutedCommand("COMMAND_REPLACE_OR_LOCK_SOURCE", typeof(MainWindow));
        public static RoutedCommand PreviewCommand = new RoutedCommand("COMMAND_VALIDATE_EXPORT", typeof(MainWindow));
        public static RoutedCommand RecalculateCommand = new RoutedCommand("COMMAND_CLEANUP_UNUSED", typeof(MainWindow));
        public static RoutedCommand DocumentationCommand = new RoutedCommand("COMMAND_OPEN_DOCUMENTATION", typeof(MainWindow));
        public static RoutedCommand ValidateCommand = new RoutedCommand("COMMAND_REQUEST_SUPPORT", typeof(MainWindow));
        public static RoutedCommand DeriveCommand = new RoutedCommand("COMMAND_COPY_TO_CLIPBOARD", typeof(MainWindow));
        public static RoutedCommand ReorderCommand = new RoutedCommand("COMMAND_CUT", typeof(MainWindow));
        /// <summary>
        /// RemoveItemCommand and DeleteChartCommand get no gesture in RegisterInputGestures;
        /// UpdateModeButtons moves the Delete key between them according to the editing mode.
        /// </summary>
        public static RoutedCommand RemoveItemCommand = new RoutedCommand("COMMAND_SET_AS_UNUSED", typeof(MainWindow));
        public static RoutedCommand AddTableCommand = new RoutedCommand("COMMAND_PASTE", typeof(MainWindow));
        public static RoutedCommand MergeCommand = new RoutedCommand("COMMAND_INSERT_ROW", typeof(MainWindow));
        public static RoutedCommand ShowLogCommand = new RoutedCommand("COMMAND_LOG", typeof(MainWindow));
        public static RoutedCommand FitColumnsCommand = new RoutedCommand("COMMAND_AUTO_FIT_COLUMNS", typeof(MainWindow));
        public static RoutedCommand BrowseCommand = new RoutedCommand("COMMAND_GO_TO_MATCH", typeof(MainWindow));
        public static RoutedCommand QueryCommand = new RoutedCommand("COMMAND_FIND_REPLACE", typeof(MainWindow));
        public static RoutedCommand DeleteTransformationCommand = new RoutedCommand("COMMAND_INSERT_COLUMN", typeof(MainWindow));
        public static RoutedCommand TransformCommand = new RoutedCommand("COMMAND_PREFIX_COLUMN_NAMES", typeof(MainWindow));
        public static RoutedCommand SplitCommand = new RoutedCommand("COMMAND_PROMOTE_COLUMN", typeof(MainWindow));
        public static RoutedCommand JoinCommand = new RoutedCommand("COMMAND_CONVERT_COLUMN", typeof(MainWindow));
        public static RoutedCommand FilterCommand = new RoutedCommand("COMMAND_GROUP_BY", typeof(MainWindow));
        /// <summary>
        /// UndoCommand and RedoCommand names are also checked in OnToolTipOpening, which adds the
        /// description of the next undo or redo action to their tooltip.
        /// </summary>
        public static RoutedCommand UndoCommand = new RoutedCommand("COMMAND_ZOOM_IN", typeof(MainWindow));
        public static RoutedCommand RedoCommand = new RoutedCommand("COMMAND_ZOOM_OUT", typeof(MainWindow));
        public static RoutedCommand PivotCommand = new RoutedCommand("COMMAND_PARAMETERS_FIND_REPLACE", typeof(MainWindow));
        public static RoutedCommand GroupCommand = new RoutedCommand("COMMAND_PARAMETERS_CANCEL", typeof(MainWindow));
        public static RoutedCommand CloseTabCommand = new RoutedCommand("COMMAND_CLOSE_TAB", typeof(MainWindow));
        public static RoutedCommand DeleteChartCommand = new RoutedCommand("COMMAND_SHOW_CELL", typeof(MainWindow));
        public static RoutedCommand DuplicateTableCommand = new RoutedCommand("COMMAND_DUPLICATE_TRANSFORM", typeof(MainWindow));
        public static RoutedCommand RenameCommand = new RoutedCommand("COMMAND_UNDO", typeof(MainWindow));
        public static RoutedCommand ConfigureCommand = new RoutedCommand("COMMAND_C1_EDITOR_HELP", typeof(MainWindow));
        public static RoutedCommand CopyCommand = new RoutedCommand("COMMAND_COPY_CELL_TO_CLIPBOARD", typeof(MainWindow));
        public static RoutedCommand HelpTopicsCommand = new RoutedCommand("COMMAND_EXPORT", typeof(MainWindow));
        public static RoutedCommand ExitCommand = new RoutedCommand("COMMAND_EXIT", typeof(MainWindow));
        public static RoutedCommand HelpCommand = new RoutedCommand("COMMAND_REQUEST_DEMO", typeof(MainWindow));
        public static RoutedCommand HelpSelectionCommand = new RoutedCommand("COMMAND_SET_FREE_TRIAL", typeof(MainWindow));
        public static RoutedCommand ShowAboutCommand = new RoutedCommand("COMMAND_SETTINGS", typeof(MainWindow));
        public static RoutedCommand ShowOptionsCommand = new RoutedCommand("COMMAND_ABOUT", typeof(MainWindow));

        public MainWindow()
        {
            // Must run first so that the named XAML elements used by every later step exist.
            this.InitializeComponent();
            this.Icon = AppContext.GetAppIcon();
            LicenseState.Refresh(false, null);
            this.InitializeAboutTexts();
            // The link is two-way: the panel receives the workspace, and the workspace receives
            // the panel as its host.
            this.EditorPanel.SetWorkspace(this.Workspace);
            this.Workspace.SetWorkspaceHost(this.EditorPanel);
            this.RegisterInputGestures();
            this.RestoreWindowState();
            this.InitializeRecentMenus();
            // Any status change reported by ModelRunner refreshes the status bar indicators and
            // the warning and situation counts.
            ModelRunner.AddStatusChangedHandler(delegate
            {
                this.UpdateStatusBar();
            });
        }

        /// <summary>
        /// Returns the current ClipboardMonitor
        /// </summary>
        /// <returns></returns>
        public ClipboardMonitor GetClipboardMonitor()
        {
            // Returns null until OnWindowLoaded has created the monitor.
            return this.clipboardMonitor;
        }

        /// <summary>
        /// Sets the current ClipboardMonitor
        /// </summary>
        /// <param name="monitor"></param>
        private void SetClipboardMonitor(ClipboardMonitor monitor)
        {
            this.clipboardMonitor = monitor;
        }

        /// <summary>
        /// While the application is restarting, the save prompt, disposal and saving of window
        /// state are all skipped and the close goes straight to the base class.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!AppContext.IsRestarting())
            {
                this.Workspace.ScrollTabsToSelection();
                this.Workspace.ZoomWorkspace();
                // A cancelled prompt or a failed save keeps the window open; the early return
                // comes before disposal, so the editor panel and clipboard monitor stay usable.
                if (!this.ConfirmSaveChanges())
                {
                    e.Cancel = true;
                    return;
                }
                this.EditorPanel.Dispose();
                this.GetClipboardMonitor().Dispose();
                // Window placement and sidebar width are stored only after the user has agreed to
                // close.
                this.SaveWindowState();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// The clipboard monitor is created here rather than in the constructor and receives the
        /// window. Tooltips are attached here because they search the ModeTabs logical tree. The
        /// startup file is opened before the first status bar refresh, and AppStartup is notified
        /// last, after WpfUtil.DoEvents.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            this.SetClipboardMonitor(new ClipboardMonitor(this));
            this.InitializeToolTips();
            this.OpenStartupFile();
            this.UpdateStatusBar();
            WpfUtil.DoEvents();
            AppStartup.OnMainWindowLoaded();
        }

        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Caps the sidebar so that the content column keeps its MinWidth. Example: new width
            // 1000, splitter 5 and content MinWidth 400 give MaxWidth 595. If the sidebar is 700
            // wide, 700 + 5 + 400 = 1105 exceeds 1000, so its width is set to 595. Math.Max keeps
            // the cap at 0 when the window is narrower than splitter plus minimum content.
            var maxGoodWidth = Math.Max(0, e.NewSize.Width - this.SplitterColumn.ActualWidth - this.ContentColumn.MinWidth);
            this.SidebarColumn.MaxWidth = maxGoodWidth;
            if (e.NewSize.Width < this.SidebarColumn.ActualWidth + this.SplitterColumn.ActualWidth + this.ContentColumn.MinWidth)
            {
                this.SidebarColumn.Width = new GridLength(maxGoodWidth);
            }
        }

        public void SwitchToRunMode()
        {
            // Does nothing when the workspace is already in editing mode, so repeated calls do not
            // repeat the refresh.
            if (this.Workspace.IsEditingMode())
            {
                return;
            }
            // The handler is detached while index 4 is set, so OnModeTabsSelectionChanged does not
            // run its finish-editing prompt, layout change or delayed window logic; this method
            // switches editing mode on and hides floating windows itself.
            this.ModeTabs.SelectionChanged -= this.OnModeTabsSelectionChanged;
            this.ModeTabs.SelectedIndex = 4;
            this.ModeTabs.SelectionChanged += this.OnModeTabsSelectionChanged;
            this.Workspace.SetEditingMode(true);
            this.UpdateModeButtons();
            this.UpdateStatusBar();
            this.EditorPanel.RefreshMode();
            AppContext.HideFloatingWindows();
        }

        public void SwitchToDesignMode()
        {
            // Mirror of SwitchToRunMode: it acts only while editing mode is on, selects index 1
            // with the handler detached, turns editing mode off and shows floating windows again.
            if (!this.Workspace.IsEditingMode())
            {
                return;
            }
            this.ModeTabs.SelectionChanged -= this.OnModeTabsSelectionChanged;
            this.ModeTabs.SelectedIndex = 1;
            this.ModeTabs.SelectionChanged += this.OnModeTabsSelectionChanged;
            this.Workspace.SetEditingMode(false);
            this.UpdateModeButtons();
            this.UpdateStatusBar();
            this.EditorPanel.RefreshMode();
            AppContext.ShowFloatingWindows();
        }

        private void OnFileDropped(object sender, FileDropEventArgs e)
        {
            // The drop point is used by OpenFile only for non-project files, where it places the
            // new imported table; a dropped project file ignores it.
            this.OpenFileAtPoint(e.GetFilePath(), e.GetDropPoint());
        }

        private void OnWorkspaceSelectionChanged(object sender, EventArgs e)
        {
            this.UpdateStatusBar();
            this.UpdateModeButtons();
            // Besides refreshing the window, this passes the workspace's active cell and its
            // column format to AppContext after every selection change.
            AppContext.UpdateActiveCell(this.Workspace.GetActiveCell(), this.Workspace.GetActiveColumnFormat());
        }

        private void OnSidebarItemSelecting(object sender, CancelableEventArgs e)
        {
            var cancelIfNotChanged = true;
            ActionLogger.LogItemSelected(e.GetItem());
            // The flag is true in two cases. The item is a ReportModel that is already the
            // selected tab, compared by reference through the object casts. Or the item is null
            // while the editor panel is editing a selection.
            var pane = (e.GetItem() is ReportModel && (object)this.Workspace.GetSelectedTabItem() == e.GetItem()) || (e.GetItem() == null && this.EditorPanel.IsEditingSelection());
            bool? paneOperationCancelled = this.EditorPanel.TryFinishEditing(pane);
            // Cancel is set for both true and false results; only a null result lets the sidebar's
            // own selection change go ahead.
            e.Cancel = paneOperationCancelled.HasValue;
            // The workspace selection is updated here only when TryFinishEditing returned true, so
            // the matching branch below sets what is selected instead of the sidebar.
            if (paneOperationCancelled == cancelIfNotChanged)
            {
                // Dispatch is by the item's runtime type. The first matching branch wins, and an
                // item of any other type leaves the workspace selection as it was.
                if (e.GetItem() is TransformationBase)
                {
                    this.Workspace.SelectTransformation((TransformationBase)e.GetItem());
                    this.Workspace.SetTransformationSelected(true);
                }
                else if (e.GetItem() is WorkspaceTableControl)
                {
                    this.Workspace.SelectObjectControl((WorkspaceTableControl)e.GetItem());
                    this.Workspace.SetTransformationSelected(false);
                }
                else if (e.GetItem() is ChartView)
                {
                    this.Workspace.SelectObjectControl((ChartView)e.GetItem());
                }
                else if (e.GetItem() is ReportModel)
                {
                    this.Workspace.SelectTabItem((ReportModel)e.GetItem());
                }
                else if (e.GetItem() is ConnectorPath)
                {
                    this.Workspace.ApplyTableStyle((ConnectorPath)e.GetItem());
                }
                else if (e.GetItem() is Tuple<WorkspaceTableControl, FileDataGrid, int, int>)
                {
                    // The tuple carries the table control, its grid and two ints passed to
                    // SelectCell. The table is selected first so that the grid belongs to the
                    // selected control before the cell is selected and scrolled into view.
                    var tagParts = (Tuple<WorkspaceTableControl, FileDataGrid, int, int>)e.GetItem();
                    this.Workspace.SelectObjectControl(tagParts.Item1);
                    tagParts.Item2.SelectCell(tagParts.Item3, tagParts.Item4);
                    tagParts.Item2.ScrollToSelection(true);
                }
                else if (e.GetItem() is Chart)
                {
                    var chart = (Chart)e.GetItem();
                    // Charts, series and categories are found through the selected tab's
                    // workspace. A Chart selects its control and clears any sub-selection with
                    // null, while a Series or Category becomes the selected object inside that
                    // control.
                    this.Workspace.SelectObjectControl(this.Workspace.GetSelectedTabWorkspace().FindChartControl(chart));
                    this.Workspace.GetSelectedChartControl().SetSelectedObject(null);
                }
                else if (e.GetItem() is Series)
                {
                    var series = (Series)e.GetItem();
                    this.Workspace.SelectObjectControl(this.Workspace.GetSelectedTabWorkspace().FindChartControl(series.Chart));
                    this.Workspace.GetSelectedChartControl().SetSelectedObject(series);
                }
                else if (e.GetItem() is Category)
                {
                    var category = (Category)e.GetItem();
                    this.Workspace.SelectObjectControl(this.Workspace.GetSelectedTabWorkspace().FindChartControl(category.Chart));
                    this.Workspace.GetSelectedChartControl().SetSelectedObject(category);
                }
                else if (e.GetItem() == null)
                {
                    // A null item clears the object selection.
                    this.Workspace.SelectObjectControl(null);
                }
            }
        }

        private void OnSelectionChanging(object sender, CancelableEventArgs e)
        {
            // Only a false result cancels the change; null and true both let it go ahead.
            e.Cancel = this.EditorPanel.TryFinishEditing(false) == false;
        }

        private void OnTabChanging(object sender, CancelableEventArgs e)
        {
            // Every item routed here is expected to be a ReportModel, because the cast is
            // unconditional.
            var selectedTab = (ReportModel)e.GetItem();
            // The editor is asked to finish only when a different tab is chosen; choosing the
            // current tab skips this.
            if ((object)selectedTab != (object)this.Workspace.GetSelectedTabItem())
            {
                e.Cancel = this.EditorPanel.TryFinishEditing(false) == false;
            }
            // This confirmation depends only on Cancel and the target project's HasModelObjects,
            // so it also appears when the current tab is chosen again.
            if (!e.Cancel && selectedTab.GetProject().HasModelObjects)
            {
                e.Cancel = !DialogService.Confirm("The selected source produced more data than can be shown in one of the output tables. Only part of the data will be shown. If you change the selected source, the remaining data will be lost. Continue?", this);
            }
        }

        private void OnConnectorSelected(object sender, ConnectorSelectedEventArgs e)
        {
            this.UpdateStatusBar();
        }

        private void OnWorkspaceChanged(object sender, EventArgs e)
        {
            this.UpdateStatusBar();
        }

        private void OnEditorPanelMaximized(object sender, EventArgs e)
        {
            // The panel is removed from EditorGrid before it is added to EditorDock, because a WPF
            // element can have only one logical parent; the grid is taken out of the dock so the
            // panel replaces it.
            this.EditorGrid.Children.Remove(this.EditorPanel);
            this.EditorDock.Children.Remove(this.EditorGrid);
            this.EditorDock.Children.Add(this.EditorPanel);
            AppContext.HideFloatingWindows();
        }

        private void OnEditorPanelRestored(object sender, EventArgs e)
        {
            // Reverses the maximize steps: the grid goes back into the dock, and the panel goes
            // back into grid cell 0,0 with a span of 1 by 1.
            this.EditorDock.Children.Remove(this.EditorPanel);
            this.EditorDock.Children.Add(this.EditorGrid);
            WpfUtil.AddToGrid(this.EditorPanel, this.EditorGrid, 0, 0, 1, 1);
            // Floating windows come back only for tab indices other than 0 and 4.
            // OnModeTabsSelectionChanged hides them for those indices, because index 0 maximizes
            // content and index 4 turns on editing mode.
            if (!HelperUtil.IsOneOf(this.ModeTabs.SelectedIndex, 0, 4))
            {
                AppContext.ShowFloatingWindows();
            }
        }

        private void OnModeTabsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before moving to index 0 or 4, the editor must finish its edit, with true passed
            // only for index 0. A false result sets the index back to previousTabIndex. That
            // change raises SelectionChanged again, so this handler runs once more for the
            // restored index.
            if ((this.ModeTabs.SelectedIndex == 0) || (this.ModeTabs.SelectedIndex == 4))
            {
                var suggestRun = (this.ModeTabs.SelectedIndex == 0);
                bool? operationCancelled = this.EditorPanel.TryFinishEditing(suggestRun);
                if (operationCancelled == false)
                {
                    this.ModeTabs.SelectedIndex = this.previousTabIndex;
                    return;
                }
            }
            // Index 0 maximizes the content area. Every other index restores the normal layout
            // without forcing the run tab.
            if (this.ModeTabs.SelectedIndex == 0)
            {
                this.MaximizeContent();
            }
            else
            {
                this.RestoreLayout(false);
            }
            var oldIsWorkingWithWizard = this.Workspace.IsEditingMode();
            // Editing mode is on only for index 4. The mode-dependent refresh below runs only when
            // the mode really changed and a project is loaded.
            this.Workspace.SetEditingMode(this.ModeTabs.SelectedIndex == 4);
            this.UpdateModeButtons();
            if ((this.Workspace.IsEditingMode() != oldIsWorkingWithWizard) && (this.Workspace.GetProject() != null))
            {
                this.UpdateStatusBar();
                this.EditorPanel.RefreshMode();
            }
            // Both branches wait 100 ms on a thread-pool thread and then use Dispatcher.Invoke,
            // because the floating windows belong to the UI thread; hiding applies in editing mode
            // or while content is maximized.
            if (this.Workspace.IsEditingMode() || this.IsContentMaximized())
            {
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.HideFloatingWindowsDelayed));
            }
            else
            {
                System.Threading.ThreadPool.QueueUserWorkItem((object state) =>
                {
                    System.Threading.Thread.Sleep(100);
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        AppContext.ShowFloatingWindows();
                    }));
                });
            }
            // Recorded last, so the early return after a revert leaves the old value; the
            // re-entrant call raised by the revert records the restored index.
            this.previousTabIndex = this.ModeTabs.SelectedIndex;
        }

        private void RegisterInputGestures()
        {
            // Gestures are added to the static commands, so they apply wherever these commands are
            // bound. For example, F5 runs COMMAND_VALIDATE, which is SetDebugMode(false), and
            // Ctrl+F5 runs COMMAND_VALIDATE_SOLVER, which is SetDebugMode(true). The Delete key is
            // assigned later by UpdateModeButtons.
            BrowseCommand.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control));
            RunCommand.InputGestures.Add(new KeyGesture(Key.F5));
            DebugCommand.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.Control));
            PreviewCommand.InputGestures.Add(new KeyGesture(Key.F6));
            RecalculateCommand.InputGestures.Add(new KeyGesture(Key.F7));
            UndoCommand.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control));
            RedoCommand.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));
            CopyCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));
            DeriveCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
            MergeCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control));
            QueryCommand.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));
            HelpTopicsCommand.InputGestures.Add(new KeyGesture(Key.F8));
            HelpSelectionCommand.InputGestures.Add(new KeyGesture(Key.F1, ModifierKeys.Shift));
            HelpCommand.InputGestures.Add(new KeyGesture(Key.F1));
        }

        private void OnCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Returns before the window is initialized, leaving CanExecute at its default of
            // false, so every command is disabled until then.
            if (!this.IsInitialized)
            {
                return;
            }
            var isBuilding = this.EditorPanel.IsBuilding();
            var cmd = ((RoutedCommand)(e.Command));
            // The switch also matches names such as COMMAND_SAVE_FILE that belong to no field in
            // this class, so any command routed to this handler is judged by its name alone.
            switch (cmd.Name)
            {
                case "COMMAND_SAVE_FILE":
                    // Save is enabled only when a project is loaded and it has unsaved changes.
                    e.CanExecute = (this.Workspace.GetProject() != null && this.Workspace.GetProject().IsChanged);
                    break;
                case "COMMAND_VALIDATE":
                    // Run is enabled whenever NameUniquifier.IsEmpty reports that the current
                    // project is not empty.
                    e.CanExecute = !NameUniquifier.IsEmpty(this.Workspace.GetProject());
                    break;
                case "COMMAND_VALIDATE_SOLVER":
                case "COMMAND_OPEN_DOCUMENTATION":
                case "COMMAND_REQUEST_SUPPORT":
                    // These three need a loaded project whose ModelObjects list is neither null
                    // nor empty.
                    e.CanExecute = (this.Workspace.GetProject() != null && !CollectionUtil.IsListNullOrEmpty(this.Workspace.GetProject().ModelObjects));
                    break;
                case "COMMAND_REPLACE_OR_LOCK_SOURCE":
                    e.CanExecute = (this.Workspace.GetSelectedTransformation() != null);
                    break;
                case "COMMAND_ZOOM_IN":
                    e.CanExecute = this.Workspace.CanUndo();
                    break;
                case "COMMAND_ZOOM_OUT":
                    e.CanExecute = this.Workspace.CanRedo();
                    break;
                case "COMMAND_COPY_CELL_TO_CLIPBOARD":
                    e.CanExecute = this.Workspace.CanCopyCell();
                    break;
                case "COMMAND_SET_AS_UNUSED":
                    // This is the only case that also depends on whether the editor panel is
                    // building.
                    e.CanExecute = (this.Workspace.CanAddTable() && (isBuilding == false));
                    break;
                case "COMMAND_PASTE":
                    e.CanExecute = this.Workspace.CanEditTitle();
                    break;
                case "COMMAND_INSERT_ROW":
                    e.CanExecute = this.Workspace.CanMoveTab();
                    break;
                case "COMMAND_GO_TO_MATCH":
                    // Needs a selected transformation whose output is valid.
                    e.CanExecute = (this.Workspace.GetSelectedTransformation() != null && this.Workspace.GetSelectedTransformation().IsOutputValid);
                    break;
                case "COMMAND_LOG":
                    e.CanExecute = this.Workspace.CanSaveModel();
                    break;
                case "COMMAND_AUTO_FIT_COLUMNS":
                    e.CanExecute = this.Workspace.CanFitColumns();
                    break;
                case "COMMAND_FIND_REPLACE":
                    e.CanExecute = this.Workspace.CanUseTableOutput();
                    break;
                case "COMMAND_INSERT_COLUMN":
                    e.CanExecute = this.Workspace.HasSelectedTransformation();
                    break;
                case "COMMAND_PREFIX_COLUMN_NAMES":
                    e.CanExecute = this.Workspace.CanMoveLeft();
                    break;
                case "COMMAND_PROMOTE_COLUMN":
                    e.CanExecute = this.Workspace.CanMoveRight();
                    break;
                case "COMMAND_CONVERT_COLUMN":
                    e.CanExecute = this.Workspace.CanDuplicateTransformation();
                    break;
                case "COMMAND_GROUP_BY":
                    e.CanExecute = this.Workspace.CanDeleteTable();
                    break;
                case "COMMAND_PARAMETERS_FIND_REPLACE":
                    e.CanExecute = this.Workspace.CanCopyCellValue();
                    break;
                case "COMMAND_PARAMETERS_CANCEL":
                    e.CanExecute = this.Workspace.CanFitColumnsValue();
                    break;
                case "COMMAND_SHOW_CELL":
                    e.CanExecute = this.Workspace.HasSelectedReportObject();
                    break;
                default:
                    // Any name without a case is enabled.
                    e.CanExecute = true;
                    break;
            }
        }

        private void OnCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var cmd = ((RoutedCommand)(e.Command));
            // Save and Save As stop when an open parameters editor refuses to apply its changes,
            // so a project is never saved with unapplied parameter edits.
            if (HelperUtil.IsOneOf(cmd.Name, "COMMAND_SAVE_FILE", "COMMAND_SAVE_FILE_AS") && this.EditorPanel.HasParametersEditor() && !this.EditorPanel.GetParametersEditor().ApplyChanges(false, false, this.Workspace.GetProject().AutoRun))
            {
                return;
            }
            // COMMAND_AUTORUN counts as a run only while auto-run is off, that is, when it is
            // about to be switched on; switching it off skips applying pending changes.
            if (HelperUtil.IsOneOf(cmd.Name, "COMMAND_VALIDATE", "COMMAND_VALIDATE_SOLVER") || ((cmd.Name == "COMMAND_AUTORUN") && (this.Workspace.GetProject().AutoRun == false)))
            {
                if (this.EditorPanel.HasParametersEditor() && !this.EditorPanel.GetParametersEditor().ApplyChanges(true, false, this.Workspace.GetProject().AutoRun))
                {
                    return;
                }
                // Pending editor changes must apply before a run; a failed apply stops the
                // command.
                if (this.EditorPanel.HasPendingChanges() && !this.EditorPanel.ApplyPendingChanges())
                {
                    return;
                }
            }
            // The listed names skip TryFinishEditing entirely, so these commands act without
            // ending the editor's current edit.
            if (!HelperUtil.IsOneOf(cmd.Name, "COMMAND_ZOOM_IN", "COMMAND_ZOOM_OUT", "COMMAND_SET_AS_UNUSED", "COMMAND_INSERT_COLUMN", "COMMAND_REQUEST_DEMO", "COMMAND_PARAMETERS_FIND_REPLACE", "COMMAND_PARAMETERS_CANCEL", "COMMAND_AUTO_FIT_COLUMNS", "COMMAND_AUTORUN"))
            {
                // True is passed only for the documentation, cleanup, preview and support command
                // names. Only a false result stops the command; null and true both continue.
                var cancelIfNotChanged = HelperUtil.IsOneOf(cmd.Name, "COMMAND_OPEN_DOCUMENTATION", "COMMAND_CLEANUP_UNUSED", "COMMAND_VALIDATE_EXPORT", "COMMAND_REQUEST_SUPPORT");
                bool? paneOperationCancelled = this.EditorPanel.TryFinishEditing(cancelIfNotChanged);
                if (paneOperationCancelled == false)
                {
                    return;
                }
            }
            // Popups are closed before dispatch for every command except an undo or redo whose
            // next action is a CommandAction on an ImportSqlTransformation; in that case they stay
            // open.
            switch (cmd.Name)
            {
                case "COMMAND_ZOOM_IN":
                    if (this.CanUndoWithoutImport())
                    {
                        this.EditorPanel.ClosePopups(false);
                    }
                    break;
                case "COMMAND_ZOOM_OUT":
                    if (this.CanRedoWithoutImport())
                    {
                        this.EditorPanel.ClosePopups(false);
                    }
                    break;
                default:
                    this.EditorPanel.ClosePopups(false);
                    break;
            }
            switch (cmd.Name)
            {
                case "COMMAND_ADD_OR_REMOVE_TABLE":
                    // RestoreLayout acts only while content is maximized, and then it also selects
                    // the run tab; it runs even when NewProject returned early at the save prompt.
                    this.NewProject();
                    this.RestoreLayout(true);
                    break;
                case "COMMAND_ADD_OR_REMOVE_SOURCE":
                    this.ShowOpenProjectDialog();
                    break;
                case "COMMAND_SAVE_FILE":
                    this.SaveProject(false);
                    break;
                case "COMMAND_SAVE_FILE_AS":
                    this.SaveProject(true);
                    break;
                case "COMMAND_AUTORUN":
                    this.ToggleAutoRun();
                    break;
                case "COMMAND_VALIDATE":
                    this.SetDebugMode(false);
                    break;
                case "COMMAND_VALIDATE_SOLVER":
                    this.SetDebugMode(true);
                    break;
                case "COMMAND_REPLACE_OR_LOCK_SOURCE":
                    this.Workspace.RefreshSelectedTransformation();
                    break;
                case "COMMAND_VALIDATE_EXPORT":
                    this.OpenDataPreview();
                    break;
                case "COMMAND_CLEANUP_UNUSED":
                    this.RefreshAndRecalculate();
                    break;
                case "COMMAND_OPEN_DOCUMENTATION":
                    this.OpenDocumentation();
                    break;
                case "COMMAND_REQUEST_SUPPORT":
                    this.RequestSupport();
                    break;
                case "COMMAND_SET_AS_UNUSED":
                    this.Workspace.AddItemFromSelection();
                    break;
                case "COMMAND_COPY_TO_CLIPBOARD":
                    this.Workspace.DeriveTable();
                    break;
                case "COMMAND_CUT":
                    this.Workspace.AddChartOnTable();
                    break;
                case "COMMAND_PASTE":
                    this.Workspace.EditTitle();
                    break;
                case "COMMAND_INSERT_ROW":
                    this.Workspace.MoveTabToOther();
                    break;
                case "COMMAND_LOG":
                    this.ShowColumnCommands();
                    break;
                case "COMMAND_AUTO_FIT_COLUMNS":
                    this.Workspace.GetSelectedTableControl().FitColumns();
                    break;
                case "COMMAND_GO_TO_MATCH":
                    this.Workspace.AddSandboxTable(null);
                    break;
                case "COMMAND_FIND_REPLACE":
                    this.Workspace.ClearSelection();
                    break;
                case "COMMAND_INSERT_COLUMN":
                    this.Workspace.DeleteTransformation();
                    break;
                case "COMMAND_PREFIX_COLUMN_NAMES":
                    this.Workspace.MoveTransformationLeft();
                    break;
                case "COMMAND_PROMOTE_COLUMN":
                    this.Workspace.MoveTransformationRight();
                    break;
                case "COMMAND_CONVERT_COLUMN":
                    this.Workspace.DuplicateTransformation();
                    break;
                case "COMMAND_GROUP_BY":
                    this.Workspace.DeleteTableAndMerge();
                    break;
                case "COMMAND_ZOOM_IN":
                    this.UseFirstInput();
                    break;
                case "COMMAND_ZOOM_OUT":
                    this.UseSecondInput();
                    break;
                case "COMMAND_PARAMETERS_FIND_REPLACE":
                    this.Workspace.FitColumns();
                    break;
                case "COMMAND_PARAMETERS_CANCEL":
                    this.Workspace.AutoFitColumns();
                    break;
                case "COMMAND_CLOSE_TAB":
                    this.EditorPanel.CloseActiveEditor();
                    break;
                case "COMMAND_SHOW_CELL":
                    this.Workspace.RemoveSelectedReportObject();
                    break;
                case "COMMAND_DUPLICATE_TRANSFORM":
                    this.Workspace.TogglePageBorders();
                    break;
                case "COMMAND_UNDO":
                    this.Workspace.EditPageSetup();
                    break;
                case "COMMAND_C1_EDITOR_HELP":
                    ConfigurationLauncher.Show();
                    break;
                case "COMMAND_COPY_CELL_TO_CLIPBOARD":
                    this.Workspace.GetSelectedTableControl().CopyCell();
                    break;
                case "COMMAND_EXPORT":
                    this.ShowHelpTopics();
                    break;
                case "COMMAND_EXIT":
                    this.Close();
                    break;
                case "COMMAND_REQUEST_DEMO":
                    AppContext.OpenHelp();
                    break;
                case "COMMAND_SET_FREE_TRIAL":
                    AppContext.OpenSelectionHelp();
                    break;
                case "COMMAND_SETTINGS":
                    this.ShowSettings();
                    break;
                case "COMMAND_ABOUT":
                    this.ShowOptions();
                    break;
                default:
                    break;
            }
            // Makes WPF run OnCommandCanExecute again, because the command that just ran may have
            // changed undo state, the selection or IsChanged.
            CommandManager.InvalidateRequerySuggested();
            // The status bar is refreshed after every command, including names with no case in the
            // switch.
            this.UpdateStatusBar();
        }

        private void UpdateModeButtons()
        {
            if (this.Workspace.GetProject() != null)
            {
                // The run menu icon shows the project's AutoRun flag; nothing is updated when
                // there is no project.
                this.RunMenuItem.Image = (this.Workspace.GetProject().AutoRun ? AppContext.GetImage("Lightning") : AppContext.GetImage("LightningDisabled"));
            }
            if (this.Workspace.IsEditingMode())
            {
                // In editing mode, the mode button's image key and image depend on whether the
                // selected report object is a ReportModelObject.
                var numericSummary = (this.Workspace.GetSelectedReportObject() is Morph.CSContracts.Reporting.ReportModelObject);
                this.ModeMenuItem.ImageKey = (numericSummary ? "IMG_BUTTON_NUMERIC_SUMMARY" : "IMG_BUTTON_TRANSFORMATION_PIPELINE");
                this.ModeMenuItem.Image = (numericSummary ? AppContext.GetImage("DataTable") : AppContext.GetImage("Summation"));
                // In editing mode, Delete belongs to DeleteChartCommand (COMMAND_SHOW_CELL, which
                // removes the selected report object). Otherwise it belongs to RemoveItemCommand
                // (COMMAND_SET_AS_UNUSED). The count checks make repeated calls idempotent so the
                // Delete gesture is never added twice.
                if (RemoveItemCommand.InputGestures.Count == 1)
                {
                    RemoveItemCommand.InputGestures.RemoveAt(0);
                }
                if (DeleteChartCommand.InputGestures.Count == 0)
                {
                    DeleteChartCommand.InputGestures.Add(new KeyGesture(Key.Delete));
                }
            }
            else
            {
                if (DeleteChartCommand.InputGestures.Count == 1)
                {
                    DeleteChartCommand.InputGestures.RemoveAt(0);
                }
                if (RemoveItemCommand.InputGestures.Count == 0)
                {
                    RemoveItemCommand.InputGestures.Add(new KeyGesture(Key.Delete));
                }
            }
        }

        /// <summary>
        /// Opens the named file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="position"></param>
        public void OpenFileAtPoint(string fileName, Point? position)
        {
            ActionLogger.LogFileDropped(fileName);
            // Called as a non-startup open without run-after-open, so a project file first prompts
            // to save unsaved changes and auto-run is left to LoadProject.
            this.OpenFile(fileName, false, false, position, null);
        }

        /// <summary>
        /// Opens the file passed at startup
        /// </summary>
        private void OpenStartupFile()
        {
            // Used only when the command line names a non-empty file path; otherwise a new empty
            // project is created.
            if (AppContext.GetCommandLine().HasFile() && !string.IsNullOrEmpty(AppContext.GetCommandLine().GetFilePath()))
            {
                // Undoes a maximized layout and selects the run tab before the startup file is
                // opened.
                this.RestoreLayout(true);

                // The callback runs only after a project file has loaded successfully. OpenFile
                // calls it before starting auto-run, so input parameters are applied before the
                // first automatic run. A non-project startup file never triggers it.
                this.OpenFile(AppContext.GetCommandLine().GetFilePath(), true, true, null, delegate
                {
                    if (!string.IsNullOrEmpty(AppContext.GetCommandLine().GetInputStatePath()))
                    {
                        try
                        {
                            // The input-state file is read, its parameters are applied, and the
                            // temporary file is deleted. If reading or applying throws, the
                            // deletion is skipped and the error is logged and shown.
                            var inputState = new Morph.CSContracts.InputState.InputState();
                            inputState.ReadFile(AppContext.GetCommandLine().GetInputStatePath());
                            this.ApplyInputParameters(inputState.Parameters);
                            FileSystemUtil.DeleteTempFileIfExists(AppContext.GetCommandLine().GetInputStatePath(), true);
                        }
                        catch (Exception ex)
                        {
                            ActionLogger.LogException(ex, null);
                            DialogService.ShowMessage("Automatically setting the parameter values failed: " + ex.Message, this);
                        }
                    }
                });
            }
            else
            {
                this.NewProject();
            }
        }

        /// <summary>
        /// Attempts to as automatically as possible set the parameter values based on the InputState object
        /// </summary>
        /// <param name="inputParameters"></param>
        private void ApplyInputParameters(Morph.CSContracts.InputState.InputParameterCollection inputParameters)
        {
            // An empty input collection changes nothing and does not refresh the editor.
            if (inputParameters.Any<Morph.CSContracts.InputState.InputParameter>())
            {
                // The collection returned by Clone is taken before any parameter is touched. The
                // loop below changes the live parameters in place, and this snapshot is assigned
                // back if anything fails or the user declines, so the overrides are applied all
                // together or not at all.
                var temporaryParameterCollection = this.Workspace.GetProject().Parameters.Clone();
                var message = new StringBuilder();
                var undoParameterTuples = new List<DialogItem>();
                foreach (var inputParameter in (inputParameters))
                {
                    // Input parameters are matched by name. Each one ends in exactly one outcome:
                    // a message, an applied override, or the mismatch message at the end of the
                    // loop.
                    var parameter = this.Workspace.GetProject().Parameters.FindByName(inputParameter.Name);
                    if (parameter == null)
                    {
                        // Something renamed or deleted the parameter used in the input.
                        // nothing can be done.
                        message.AppendLine(String.Format("There is no parameter named '{0}' in the project.", inputParameter.Name));
                        continue;
                    }
                    if (parameter.Type == Morph.CSContracts.Parameters.ParameterType.SOURCE)
                    {
                        // Parameter of source type cannot be set via InputState.
                        // Such input parameter will be skipped.
                        message.AppendLine(String.Format("Ignoring override for Source parameter '{0}'.", inputParameter.Name));
                        continue;
                    }
                    // Only inputs with a ResultOverride are applied; an input without one falls
                    // through to the type-mismatch message below.
                    if (inputParameter.ResultOverride != null)
                    {
                        var oldValue = parameter.Value;
                        parameter.ResultOverride = inputParameter.ResultOverride;
                        // A DATE override must be a Number cell whose Item passes IsOADate; it is
                        // turned into a DateTime and stored as a yyyy-MM-dd string. When this
                        // check fails, ResultOverride has already been set, but the message added
                        // here later causes the whole collection to be restored.
                        if (parameter.Type == Morph.CSContracts.Parameters.ParameterType.DATE)
                        {
                            var number = inputParameter.ResultOverride.Value as Morph.FSContracts.Cell.Number;
                            if (number != null && ContractsUtil.IsOADate(number.Item))
                            {
                                parameter.Value = DateTime.FromOADate(number.Item).ToString("yyyy-MM-dd");
                            }
                            else
                            {
                                message.AppendLine(String.Format("Ignoring invalid date '{0}'.", inputParameter.Name));
                            }
                        }
                        else
                        {
                            // Other types take the override's Content as the parameter value.
                            parameter.Value = inputParameter.ResultOverride.Content;
                        }
                        // Each applied override records name, old value and new value for
                        // ParameterChangeDialog.Edit, which lets the user accept or reject the
                        // whole set.
                        var undoTuple = new DialogItem(parameter.Name, oldValue, parameter.Value);
                        undoParameterTuples.Add(undoTuple);
                        continue;
                    }

                    // Type and value mismatch.
                    message.AppendLine(String.Format("The value passed in for parameter '{0}' is of different type than the parameter. Override will be ignored.", inputParameter.Name));
                }
                var formattedMessage = message.ToString();
                // Any message rolls back every override, including those that applied cleanly,
                // after showing the reasons.
                if (!String.IsNullOrEmpty(formattedMessage))
                {
                    DialogService.ShowMessage(String.Format("The following parameter override(s) could not be applied:\r\n\r\n{0}", formattedMessage), null);
                    // If the output has a reason for error, restore to the original value.
                    this.Workspace.GetProject().Parameters = temporaryParameterCollection;
                }
                else if (!ParameterChangeDialog.Edit(undoParameterTuples))
                {
                    this.Workspace.GetProject().Parameters = temporaryParameterCollection;
                }
                // The editor content is refreshed whether the overrides were kept or rolled back.
                this.EditorPanel.RefreshContent();
            }
        }

        private void OpenFile(string path, bool isStartup, bool runAfterOpen, Point? position, Action onOpened)
        {
            // A path that is not a directory and whose extension matches the project extension
            // case-insensitively loads as a project. Every other path, including a directory, is
            // handed to FileImporter as a data source.
            if (!FileSystemUtil.IsDirectoryPath(path) && (System.IO.Path.GetExtension(path).ToLower() == "." + WorkspaceUtil.MORPH_TRANSFORM_EXTENSION))
            {
                // Startup opens skip the save prompt, because no user project exists yet.
                if (!isStartup && (this.ConfirmSaveChanges() == false))
                {
                    return;
                }
                // Set only around LoadProject, so that the load itself does not start auto-run; it
                // is reset right after, and LoadProject catches its own exceptions.
                this.deferAutoRun = runAfterOpen;
                var loaded = this.LoadProject(path, false);
                this.deferAutoRun = false;
                if (!loaded)
                {
                    // A failed startup load falls back to a new project. A failed non-startup load
                    // keeps the empty project that LoadProject installed in its catch block.
                    if (isStartup)
                    {
                        this.NewProject();
                        return;
                    }
                }
                else
                {
                    onOpened?.Invoke();
                    if (runAfterOpen && this.Workspace.GetProject().AutoRun)
                    {
                        ModelRunner.StartAutoRun();
                    }
                }
            }
            else
            {
                // At startup, a data file gets a fresh project first. The transformation is marked
                // edited, placed at the drop position and titled with the file name. The flag
                // before the last one is true only for a startup open that should run. A null
                // transformation adds nothing.
                if (isStartup)
                {
                    this.NewProject();
                }
                var transformation = FileImporter.CreateTransformation(path, this.Workspace.GetProject());
                if (transformation != null)
                {
                    transformation.IsEdited = true;
                    this.Workspace.AddTransformationTable(transformation, position, System.IO.Path.GetFileName(path), false, runAfterOpen && isStartup, true);
                }
            }
        }

        /// <summary>
        /// Creates a new empty project
        /// </summary>
        public void NewProject()
        {
            // Cancelling the save prompt, or a failed save, leaves the current project untouched.
            if (!this.ConfirmSaveChanges())
            {
                return;
            }
            ActionLogger.LogNewProject();
            // Auto-run of the outgoing project is stopped before the new project replaces it.
            if (AppContext.GetCurrentProject() != null && AppContext.GetCurrentProject().AutoRun)
            {
                ModelRunner.StopAutoRun();
            }
            // Follows the same order LoadProject uses after reading a file: attach the data types
            // map, hand the project to the workspace, update title and mode buttons, reset
            // ConnectorLoader.
            var project = new Project();
            project.DataTypesMap = AppContext.GetDataTypesMap();
            this.Workspace.LoadProject(project);
            this.UpdateTitle();
            this.UpdateModeButtons();
            ConnectorLoader.Reset();
        }

        /// <summary>
        /// Asks for a project file and opens it
        /// </summary>
        public bool ShowOpenProjectDialog()
        {
            // Returns false if the save prompt is cancelled or no file is chosen. Auto-run is
            // stopped only after a file has been picked, and LoadProject is told not to ask again.
            if (!this.ConfirmSaveChanges())
            {
                return false;
            }
            var sourceFile = FileDialog.ShowOpen("Open Project", "." + WorkspaceUtil.MORPH_TRANSFORM_EXTENSION, "Project files", null, null);
            if (sourceFile != null)
            {
                if (AppContext.GetCurrentProject().AutoRun)
                {
                    ModelRunner.StopAutoRun();
                }
                return this.LoadProject(sourceFile, false);
            }
            return false;
        }

        public bool SaveProject(bool saveAs)
        {
            try
            {
                string file = null;
                // Uses the existing FilePath unless Save As was requested or the project was never
                // saved; otherwise a Save dialog opens, seeded with the current path.
                if (saveAs == false && !string.IsNullOrEmpty(this.Workspace.GetProject().FilePath))
                {
                    file = this.Workspace.GetProject().FilePath;
                }
                else
                {
                    file = FileDialog.ShowSave("Save Project As", "." + WorkspaceUtil.MORPH_TRANSFORM_EXTENSION, "Project files", this.Workspace.GetProject().FilePath, true, null);
                }
                // A cancelled dialog returns false without touching IsChanged, so callers such as
                // ConfirmSaveChanges abort their operation.
                if (file == null)
                {
                    return false;
                }
                ActionLogger.LogSaveProject(this.Workspace.GetProject(), file, saveAs);
                // The wait cursor is cleared after SaveFile and also in the catch block, so a
                // failing save does not leave it set.
                Mouse.OverrideCursor = Cursors.Wait;
                this.Workspace.GetProject().SaveFile(file);
                Mouse.OverrideCursor = null;
                // IsChanged is cleared only after SaveFile returned without throwing.
                this.Workspace.GetProject().IsChanged = false;
                // Temporary files are saved but kept out of the recent files list.
                if (!AppContext.GetTempFiles().Contains(file))
                {
                    this.recentFilesMenu.Add(file);
                    this.Sidebar.RefreshRecentFiles();
                }
                this.UpdateTitle();
                this.EditorPanel.RefreshMode();
                return true;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ActionLogger.LogException(ex, null);
                DialogService.ShowMessage("Failed to save file: " + ex.Message, this);
                return false;
            }
        }

        /// <summary>
        /// Should save the data
        /// </summary>
        /// <returns>Returns true if the data was not changed, or if the user chooses to save the data; otherwise returns false</returns>
        private bool ConfirmSaveChanges()
        {
            // No project, or a project without changes, returns true without asking.
            if (this.Workspace.GetProject() == null)
            {
                return true;
            }
            if (this.Workspace.GetProject().IsChanged == false)
            {
                return true;
            }
            // Yes saves and returns SaveProject's result, so a cancelled Save As dialog stops the
            // caller. No discards the changes and returns true. Cancel, the null result, returns
            // false.
            var q1 = DialogService.AskYesNoCancel("Do you want to save your changes?", this);
            if (q1 == true)
            {
                return this.SaveProject(false);
            }
            else
            {
                if (q1 == false)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the path to the list of files and opens it
        /// </summary>
        /// <param name="path"></param>
        /// <param name="askToSave"></param>
        /// <returns></returns>
        public bool LoadProject(string path, bool askToSave)
        {
            try
            {
                // Every caller in this class passes false, because it has already asked or
                // deliberately skips the prompt.
                if (askToSave)
                {
                    if (!this.ConfirmSaveChanges())
                    {
                        return false;
                    }
                }
                Mouse.OverrideCursor = Cursors.Wait;
                ActionLogger.LogOpenProject(path);
                // Order matters: the file is read into a new Project with its load messages
                // collected, the data types map is attached, and parameters are evaluated in the
                // project's global expression context. Transformation properties are validated
                // before the workspace receives the project.
                var project = new Project();
                var loadMessages = project.ReadFile(path);
                project.DataTypesMap = AppContext.GetDataTypesMap();
                Morph.Engine.Parameters.Evaluate(Morph.Engine.EvaluationContext.GlobalExpressionContext(project));
                MorphUtil.ValidateTransformationProperites(project);
                this.Workspace.LoadProject(project);
                this.UpdateTitle();
                this.UpdateModeButtons();
                ConnectorLoader.Reset();
                if (!AppContext.GetTempFiles().Contains(path))
                {
                    this.recentFilesMenu.Add(path);
                    this.Sidebar.RefreshRecentFiles();
                }
                this.EditorPanel.ClosePopups(false);
                // The wait cursor is cleared before auto-run starts and before any load-message
                // dialog appears.
                Mouse.OverrideCursor = null;
                // Auto-run starts after the project is loaded and the wait cursor is cleared,
                // unless the caller starts it itself.
                if (this.Workspace.GetProject().AutoRun && !this.deferAutoRun)
                {
                    ModelRunner.StartAutoRun();
                }
                if (!CollectionUtil.IsListNullOrEmpty(loadMessages))
                {
                    QueryLoader.ShowLoadMessages(loadMessages);
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ActionLogger.LogException(ex, null);
                // Whichever step threw, the path leaves the recent list, the error is shown, and
                // the workspace ends up with a new empty project instead of a partly loaded one.
                this.recentFilesMenu.Remove(path);
                DialogService.ShowMessage("Failed to open file: " + ex.Message, this);
                this.Workspace.LoadProject(new Project { DataTypesMap = AppContext.GetDataTypesMap() });
                this.UpdateTitle();
                this.UpdateModeButtons();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Update the title property
        /// </summary>
        public void UpdateTitle()
        {
            string name = string.Empty;
            if (this.Workspace.GetProject() != null)
            {
                // Example: file name Sales with version suffix Beta gives "Sales - " + product
                // name + " Beta". An empty suffix also drops the space, an unsaved project shows
                // "<unsaved> - ", and with no project only the product name remains.
                name = ((string.IsNullOrEmpty(this.Workspace.GetProject().FileName)) ? "<unsaved>" : this.Workspace.GetProject().FileName) + " - ";
            }
            var version = LicenseState.GetVersionSuffix();
            this.Title = name + WpfUtil.GetApplicationProductName() + ((!string.IsNullOrEmpty(version)) ? " " : string.Empty) + version;
        }

        private void ToggleAutoRun()
        {
            // The flag is flipped on the project and MarkChanged is called, so it counts as an
            // unsaved change; the icon is then refreshed before the runner starts or stops.
            this.Workspace.GetProject().AutoRun = !this.Workspace.GetProject().AutoRun;
            this.Workspace.MarkChanged();
            this.UpdateModeButtons();
            if (this.Workspace.GetProject().AutoRun == true)
            {
                ModelRunner.StartAutoRun();
            }
            else
            {
                ModelRunner.StopAutoRun();
            }
        }

        public void SetDebugMode(bool debug)
        {
            // True comes from the COMMAND_VALIDATE_SOLVER command (Ctrl+F5) and false from
            // COMMAND_VALIDATE (F5); the run is logged with the flag before it starts.
            ActionLogger.LogRun(debug);
            ModelRunner.Run(debug);
        }

        public void OpenDataPreview()
        {
            ParametersDialog.Show();
        }

        public void RefreshAndRecalculate()
        {
            // After CleanupDialog is shown, unused sources and then unused tables are removed, and
            // the content is refreshed after each step that reports a removal.
            CleanupDialog.ShowForOwner(null);
            if (this.EditorPanel.RemoveUnusedSources())
            {
                this.EditorPanel.RefreshContent();
            }
            if (this.EditorPanel.RemoveUnusedTables())
            {
                this.EditorPanel.RefreshContent();
            }
        }

        /// <summary>
        /// Opens the documentation page of the project
        /// </summary>
        private void OpenDocumentation()
        {
            // Returns quietly when DocumentationLauncher.CanOpen refuses; otherwise the
            // documentation URL is opened with Process.Start.
            if (!DocumentationLauncher.CanOpen(this.Workspace.GetProject(), this.Workspace))
            {
                return;
            }
            ActionLogger.LogOpenDocumentation();
            try
            {
                Process.Start(DocumentationHelper.GetDocumentationUrl(this.Workspace.GetProject()));
            }
            catch (Morph.CSContracts.Documentation.DocumentationException ex)
            {
                DialogService.ShowMessage(ex.Message, this);
            }
            catch (Exception ex)
            {
                ActionLogger.LogException(ex, null);
                DialogService.ShowMessage("Failed to open documentation page: " + ex.Message, this);
            }
        }

        private void RequestSupport()
        {
            // Support needs a saved project, so an unsaved one gets only a message.
            if (string.IsNullOrEmpty(this.Workspace.GetProject().FilePath))
            {
                DialogService.ShowMessage("You must first save your project before requesting support.", this);
                return;
            }
            var masterErrorCollection = new ErrorCollection();

            // Every transformation validates into one shared ErrorCollection. Any error opens the
            // error report and stops, so the upload dialog appears only when all of them pass.
            foreach (var transformation in this.Workspace.GetProject().Transformations)
            {
                transformation.ValidateProperties(this.Workspace.GetProject(), masterErrorCollection);
            }
            if (!masterErrorCollection.IsSuccess)
            {
                ErrorReportService.Show(masterErrorCollection.MakeArray(), null);
                return;
            }
            ServerUploadDialog.ShowForProject(this.Workspace.GetProject());
        }

        private void ShowSettings()
        {
            ActionLogger.LogShowSettings("");
            AppStartup.ShowSettings();
        }

        private void ShowOptions()
        {
            OptionsService.Show(null);
        }

        /// <summary>
        /// Opened by both the errors icon and the error link.
        /// </summary>
        private void ShowErrors()
        {
            // Check all transformations for errors and populate error window
            ErrorReportService.Show(Morph.Engine.ModelServices.CollectErrors(this.Workspace.GetProject()), null);
        }

        private void ShowColumnCommands()
        {
            ColumnCommands.Show(null);
        }

        public void ShowHelpTopics()
        {
            QueryWindow.ShowEditor(null, null);
        }

        public void UpdateStatusBar()
        {
            // Without a project nothing is updated, including the warning and situation counts.
            if (this.Workspace.GetProject() == null)
            {
                return;
            }
            var title = ((string.IsNullOrEmpty(this.Workspace.GetProject().FilePath)) ? "<unsaved>" : this.Workspace.GetProject().FilePath);
            // The path is trimmed to fit PathText's MaxWidth in its font; the tooltip carries the
            // full path only when trimming changed the text.
            this.PathText.Text = WpfUtil.GetTrimmedPath(title, this.PathText.MaxWidth, this.PathText.FontFamily, this.PathText.FontSize, this.PathText.Foreground);
            this.PathText.ToolTip = ((this.PathText.Text != title) ? title : null);
            if (!this.Workspace.IsEditingMode())
            {
                // Outside editing mode, the report selection items are hidden. With a table
                // selected, the table title, transformation name and dataset sizes are shown;
                // without one, the path and the project's table and transformation counts are
                // shown instead.
                WpfUtil.SetVisibility(false, this.SelectionItem, this.ActiveRowSeparator, this.CalculationItem, this.SelectionSeparator);
                WpfUtil.SetVisibility(this.Workspace.GetSelectedTableControl() != null, this.TableItem, this.TablesSeparator);
                WpfUtil.SetVisibility(this.Workspace.GetSelectedTableControl() == null, this.PathItem, this.PathSeparator);
                WpfUtil.SetVisibility(this.Workspace.GetSelectedTableControl() == null, this.TransformationsItem, this.TableTitleSeparator);
                // An ActiveRow of -1 means no active row, which hides the active row item.
                WpfUtil.SetVisibility(this.Workspace.GetSelectedTableControl() != null && this.Workspace.GetSelectedTableControl().ActiveRow > -1, this.ActiveRowItem, this.OutputSeparator);
                WpfUtil.SetVisibility(this.Workspace.GetSelectedTableControl() != null, this.TransformationsSeparator, this.RowItem);
                WpfUtil.SetVisibility(this.Workspace.GetSelectedTransformation() != null && this.Workspace.GetSelectedTransformation().IsFirstInputCalculated, this.FirstInputItem, this.RowSeparator);
                // The second input item needs a transformation with exactly two inputs whose
                // second input is calculated.
                WpfUtil.SetVisibility(this.Workspace.GetSelectedTransformation() != null && this.Workspace.GetSelectedTransformation().InputCount == 2 && this.Workspace.GetSelectedTransformation().IsSecondInputCalculated, this.SecondInputItem, this.FirstInputSeparator);
                WpfUtil.SetVisibility(this.Workspace.GetSelectedTransformation() != null && this.Workspace.GetSelectedTransformation().IsOutputValid, this.OutputItem, this.SecondInputSeparator);
                if (this.Workspace.GetSelectedTableControl() != null)
                {
                    this.UpdateActiveRow();
                    this.TableTitleText.Text = this.Workspace.GetSelectedTableControl().Title;
                    if (this.Workspace.GetSelectedTransformation() != null)
                    {
                        this.RowText.Text = this.Workspace.GetSelectedTransformation().DisplayName;
                        if (this.Workspace.GetSelectedTransformation().IsFirstInputCalculated)
                        {
                            // Each dataset line uses Width as its column count and Length as its
                            // row count.
                            this.SetDatasetInfo(this.FirstInputText, this.FirstInputIcon, "Output From Step", this.Workspace.GetSelectedTransformation().FirstInput.Dataset.Width, this.Workspace.GetSelectedTransformation().FirstInput.Dataset.Length);
                        }
                        if ((this.Workspace.GetSelectedTransformation().SecondInput != null) && this.Workspace.GetSelectedTransformation().IsSecondInputCalculated)
                        {
                            this.SetDatasetInfo(this.SecondInputText, this.SecondInputIcon, "Right Candidate", this.Workspace.GetSelectedTransformation().SecondInput.Dataset.Width, this.Workspace.GetSelectedTransformation().SecondInput.Dataset.Length);
                        }
                        if (this.Workspace.GetSelectedTransformation().IsOutputValid)
                        {
                            this.SetDatasetInfo(this.OutputText, this.OutputIcon, "Output", this.Workspace.GetSelectedTransformation().FirstOutput.Dataset.Width, this.Workspace.GetSelectedTransformation().FirstOutput.Dataset.Length);
                        }
                    }
                }
                else
                {
                    // With no table selected, the counts come from the project's Tables and
                    // Transformations collections.
                    this.TablesCountText.Text = this.Workspace.GetProject().Tables.Count.ToString();
                    this.TablesIcon.ToolTip = "Tables: " + this.TablesCountText.Text;
                    this.TransformationsCountText.Text = this.Workspace.GetProject().Transformations.Count.ToString();
                    this.TransformationsIcon.ToolTip = "Transformations: " + this.TransformationsCountText.Text;
                }
            }
            else
            {
                // In editing mode, every table and transformation item is hidden, and the
                // selection, calculation and table items appear only while a report object is
                // selected.
                WpfUtil.SetVisibility(false, this.ActiveRowItem, this.OutputSeparator);
                WpfUtil.SetVisibility(false, this.PathItem, this.PathSeparator);
                WpfUtil.SetVisibility(false, this.TransformationsItem, this.TableTitleSeparator);
                WpfUtil.SetVisibility(false, this.RowItem, this.TransformationsSeparator);
                WpfUtil.SetVisibility(false, this.FirstInputItem, this.RowSeparator);
                WpfUtil.SetVisibility(false, this.SecondInputItem, this.FirstInputSeparator);
                WpfUtil.SetVisibility(false, this.OutputItem, this.SecondInputSeparator);
                WpfUtil.SetVisibility(this.Workspace.GetSelectedReportObject() != null, this.SelectionItem, this.ActiveRowSeparator, this.CalculationItem, this.SelectionSeparator, this.TableItem, this.TablesSeparator);
                if (this.Workspace.GetSelectedReportObject() != null)
                {
                    this.TableTitleText.Text = this.Workspace.GetSelectedReportObject().DisplayName;
                    // Example: Left 10, Top 20, Width 300 and Height 150 show as "10,20" and
                    // "300x150".
                    this.SelectionText.Text = this.Workspace.GetSelectedReportObject().Left.ToString() + "," + this.Workspace.GetSelectedReportObject().Top.ToString();
                    this.CalculationText.Text = this.Workspace.GetSelectedReportObject().Width.ToString() + "x" + this.Workspace.GetSelectedReportObject().Height.ToString();
                }
            }
            // The table title gets a tooltip with its full text only when the text does not fit in
            // its MaxWidth.
            if (this.TableItem.IsVisible)
            {
                if (WpfUtil.DoesTextFit(this.TableTitleText.Text, this.TableTitleText.MaxWidth, this.TableTitleText.FontFamily, this.TableTitleText.FontSize, this.TableTitleText.Foreground))
                {
                    this.TableTitleText.ToolTip = null;
                }
                else
                {
                    this.TableTitleText.ToolTip = this.TableTitleText.Text;
                }
            }
            // Passing null makes both indicators recompute their counts from the project on every
            // refresh.
            this.UpdateRowCount(null);
            this.UpdateErrorCount(null);
        }

        /// <summary>
        /// Updates the warnings indicator.  Pass null to get the computed warning count
        /// </summary>
        /// <param name="count"></param>
        public void UpdateRowCount(int? count)
        {
            if (count == null)
            {
                // A null count is computed with NameUniquifier.CountWarnings. A count of 0 hides
                // the item, and the old text stays until a positive count replaces it.
                count = NameUniquifier.CountWarnings(this.Workspace.GetProject());
            }
            WpfUtil.SetVisibility(count > 0, this.WarningsItem);
            if (count > 0)
            {
                this.WarningsCountText.Text = count.ToString();
                this.WarningsIcon.ToolTip = ContractsUtil.QuantityString(count.Value, "Warning") + ". Click warnings button for more information.";
            }
        }

        /// <summary>
        /// Updates the situations indicator.  Pass null to get the computed situations count
        /// </summary>
        /// <param name="count"></param>
        public void UpdateErrorCount(int? count)
        {
            if (count == null)
            {
                // A null count counts the errors from ModelServices.CollectErrors other than
                // FailedInputError and CanceledError. Example: 5 errors, one failed-input and one
                // canceled, give 3.
                count = Morph.Engine.ModelServices.CollectErrors(this.Workspace.GetProject()).Where<Error>((Func<Error, bool>)((Error error) => !(error is FailedInputError) && !(error is CanceledError))).Count<Error>();
            }
            WpfUtil.SetVisibility(count > 0, this.ErrorsItem);
            if (count > 0)
            {
                this.ErrorLink.LinkText = ContractsUtil.QuantityString(count.Value, "Situation");
                this.ErrorsIcon.ToolTip = ContractsUtil.QuantityString(count.Value, "Situation");
            }
        }

        private void SetDatasetInfo(TextBlock textBlock, Image image, string caption, int columns, int rows)
        {
            // Example: 4 columns and 120 rows give "4 cols, 120". The caption "Output" becomes
            // "Output: " before the quantity strings, and an empty caption gets no separator.
            textBlock.Text = columns.ToString("0") + " cols, " + rows.ToString("0");
            if (!string.IsNullOrEmpty(caption))
            {
                caption += ": ";
            }
            image.ToolTip = caption + ContractsUtil.QuantityString(columns, "Col") + " " + ContractsUtil.QuantityString(rows, "Row");
        }

        private void UpdateActiveRow()
        {
            if ((this.Workspace.GetSelectedTableControl() != null) && (this.Workspace.GetSelectedTableControl().ActiveRow > -1))
            {
                // ActiveRow counts from zero and is shown counting from one, so 0 displays as "1".
                // With no active row the old text stays, and UpdateStatusBar hides the item.
                var text = (this.Workspace.GetSelectedTableControl().ActiveRow + 1).ToString("0");
                this.ActiveRowIcon.ToolTip = "Active row: " + text;
                this.ActiveRowText.Text = text;
            }
        }

        private void OnErrorsIconClick(object sender, MouseButtonEventArgs e)
        {
            this.ShowErrors();
        }

        private void OnErrorLinkClick(object sender, RoutedEventArgs e)
        {
            this.ShowErrors();
        }

        /// <summary>
        /// Nothing happens if the indicator is already visible. After the await, the code resumes
        /// on the UI thread and shows the item only if CancelSaveIndicator was not called during
        /// the 500 ms; a cancel at 200 ms means it is never shown.
        /// </summary>
        public async void ShowSaveIndicatorDelayed()
        {
            // Delay 500 ms before showing the waiting indicator
            if (this.SavingItem.IsVisible == false)
            {
                this.saveIndicatorCancelled = false;
                await Task.Delay(500);
                if (this.saveIndicatorCancelled == false)
                {
                    WpfUtil.SetVisibility(true, this.SavingItem);
                }
            }
        }

        public void CancelSaveIndicator()
        {
            // Sets the flag checked by a pending ShowSaveIndicatorDelayed and hides the item at
            // once.
            this.saveIndicatorCancelled = true;
            WpfUtil.SetVisibility(false, this.SavingItem);
        }

        private void InitializeRecentMenus()
        {
            // The recent files list is stored in the settings under "RecentFiles" and populates
            // the edit button's menu.
            this.recentFilesMenu = new RecentItemsList(AppContext.GetSettings(), "RecentFiles", this.EditButtonHost.GetMenu().Items, 10);
            this.recentFilesMenu.SetItemClickHandler(new ItemEventHandler2<Tuple<MenuItem, string>>((object sender, ItemEventArgs<Tuple<MenuItem, string>> args) =>
            {
                // A recent file opens unless the editor returns false or the save prompt is
                // cancelled. The editor context is then cleared and auto-run stopped before
                // LoadProject, which is told not to prompt again. Item2 of the clicked tuple is
                // the path.
                var operationCancelled = this.EditorPanel.TryFinishEditing(true);
                if (operationCancelled != false && this.ConfirmSaveChanges())
                {
                    this.EditorPanel.SetContext(null);
                    if (AppContext.GetCurrentProject().AutoRun)
                    {
                        ModelRunner.StopAutoRun();
                    }
                    this.LoadProject(args.GetItem().Item2, false);
                }
            }));
            AppContext.GetRecentQueries().AttachTo(this.DesignButtonHost.GetMenu().Items);
            AppContext.GetRecentQueries().SetItemClickHandler(new ItemEventHandler2<Tuple<MenuItem, string>>((object sender, ItemEventArgs<Tuple<MenuItem, string>> args) =>
            {
                // A recent query opens in the query editor, using Item2 of the clicked tuple.
                QueryWindow.ShowEditor(args.GetItem().Item2, null);
            }));
        }

        public void UseFirstInput()
        {
            // Does nothing when the view model cannot undo. The action is logged before Undo runs,
            // so the log records the action being undone and not the next one; UseSecondInput
            // follows the same order for redo.
            if (!this.Workspace.GetViewModel().CanUndo())
            {
                return;
            }
            ActionLogger.LogUndo(this.Workspace.GetViewModel().GetUndoAction());
            this.Workspace.GetViewModel().Undo();
            this.EditorPanel.RefreshContent();
        }

        public void UseSecondInput()
        {
            if (!this.Workspace.GetViewModel().CanRedo())
            {
                return;
            }
            ActionLogger.LogRedo(this.Workspace.GetViewModel().GetRedoAction());
            this.Workspace.GetViewModel().Redo();
            this.EditorPanel.RefreshContent();
        }

        private bool CanUndoWithoutImport()
        {
            // Returns false only when the next undo is a CommandAction on an
            // ImportSqlTransformation. OnCommandExecuted then leaves popups open; every other case
            // returns true.
            if (this.Workspace.GetViewModel().CanUndo() && (this.Workspace.GetViewModel().GetUndoAction() is CommandAction))
            {
                if ((((CommandAction)(this.Workspace.GetViewModel().GetUndoAction())).GetTransformation() is ImportSqlTransformation))
                {
                    return false;
                }
            }
            return true;
        }

        private bool CanRedoWithoutImport()
        {
            // Same test for the next redo action.
            if (this.Workspace.GetViewModel().CanRedo() && (this.Workspace.GetViewModel().GetRedoAction() is CommandAction))
            {
                if ((((CommandAction)(this.Workspace.GetViewModel().GetRedoAction())).GetTransformation() is ImportSqlTransformation))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Disables this main window
        /// </summary>
        public void DisableInput()
        {
            // Mouse input stops through hit testing, and the flag makes OnPreviewKeyDown swallow
            // every key until EnableInput clears both.
            this.IsHitTestVisible = false;
            this.inputDisabled = true;
        }

        /// <summary>
        /// Enables this main window
        /// </summary>
        public void EnableInput()
        {
            this.IsHitTestVisible = true;
            this.inputDisabled = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The key is marked handled, and the Tab logic below is skipped.
            if (this.inputDisabled)
            {
                e.Handled = true;
                base.OnPreviewKeyDown(e);
                return;
            }
            // Plain Tab is not handled here. When content is not maximized and the editor is not
            // building, Ctrl+Shift+Tab calls TryRestoreTab and Ctrl+Tab calls TryRemoveTab.
            if (e.Key == Key.Tab)
            {
                bool ctrlPressed = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);
                bool shiftPressed = ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
                if (this.IsContentMaximized() == false && !this.EditorPanel.IsBuilding())
                {
                    if (ctrlPressed & shiftPressed)
                    {
                        this.Workspace.TryRestoreTab();
                        e.Handled = true;
                    }
                    else
                    {
                        if (ctrlPressed)
                        {
                            this.Workspace.TryRemoveTab();
                            e.Handled = true;
                        }
                    }
                }
                else
                {
                    // Because & binds tighter than |, this condition equals ctrlPressed, so any
                    // Ctrl+Tab is swallowed while content is maximized or the editor is building.
                    if ((ctrlPressed | ctrlPressed & shiftPressed))
                    {
                        e.Handled = true;
                    }
                }
            }
            // The base handler runs on every path, whether or not the key was marked handled.
            base.OnPreviewKeyDown(e);
        }

        private void RestoreWindowState()
        {
            var state = AppContext.GetSettings().MainWindowState;

            // A minimized saved state opens as Normal. Saved placement is applied only to a normal
            // window, so a maximized start keeps the default bounds.
            if (state == WindowState.Minimized)
            {
                state = WindowState.Normal;
            }
            this.WindowState = state;
            if (this.WindowState == WindowState.Normal)
            {
                ConnectorBindingHelper.RestorePlacement(this, AppContext.GetSettings().MainWindowLocationAndSize, false);
            }
            // The sidebar width and the sidebar's own state are restored from the same settings
            // object that SaveWindowState writes.
            this.SidebarColumn.Width = ConnectorBindingHelper.ToGridLength(AppContext.GetSettings().SideBarWidth);
            this.Sidebar.RestoreState();
        }

        private void SaveWindowState()
        {
            AppContext.GetSettings().MainWindowState = this.WindowState;
            // Placement is saved only for a normal window, so closing while maximized keeps the
            // last normal bounds for the next start.
            if (this.WindowState == WindowState.Normal)
            {
                ConnectorBindingHelper.SavePlacement(this, AppContext.GetSettings().MainWindowLocationAndSize);
            }
            AppContext.GetSettings().SideBarWidth = ConnectorBindingHelper.FromGridLength(this.SidebarColumn.Width);
            this.Sidebar.SaveState();
        }

        private void InitializeAboutTexts()
        {
            this.ProductNameText.Text = WpfUtil.GetApplicationProductName();
            this.CopyrightText.Text = WpfUtil.GetApplicationCopyright();
            this.VersionText.Text = "Version " + WpfUtil.GetApplicationVersionString();
        }

        public void RefreshStartPage()
        {
            this.StartPage.Refresh();
        }

        private void OnLogoImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            AppContext.OpenLogoLink();
        }

        private void OnFirstStartLinkMouseDown(object sender, MouseButtonEventArgs e)
        {
            AppContext.OpenFirstStartLink();
        }

        private void OnSecondStartLinkMouseDown(object sender, MouseButtonEventArgs e)
        {
            AppContext.OpenSecondStartLink();
        }

        /// <summary>
        /// Attaches the command tooltips to the toolbar buttons
        /// </summary>
        private void InitializeToolTips()
        {
            // Buttons are copied into a list before the loop. Only commands with a CommandToolTips
            // entry get a tooltip; a button inside a CommandButton puts it on that group,
            // otherwise on the button itself. All of them share commandToolTip.
            foreach (Control control in new List<Control>(WpfUtil.FindLogicalChildren<ActionButton>(this.ModeTabs)))
            {
                RoutedCommand cmd = null;
                cmd = ((RoutedCommand)((ActionButton)control).Command);
                if ((cmd != null) && CommandToolTips.HasToolTip(cmd.Name))
                {
                    var itemGroup = WpfUtil.FindParentByType<CommandButton>(control);
                    if (itemGroup == null)
                    {
                        control.ToolTip = this.commandToolTip;
                        control.ToolTipOpening += this.OnToolTipOpening;
                    }
                    else
                    {
                        itemGroup.ToolTip = this.commandToolTip;
                        itemGroup.ToolTipOpening += this.OnToolTipOpening;
                    }
                }
            }
        }

        private void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            RoutedCommand cmd = null;
            // The sender is the CommandButton group or the ActionButton that received the tooltip
            // in InitializeToolTips.
            if (sender is CommandButton)
            {
                cmd = ((RoutedCommand)(((CommandButton)(sender)).Command));
            }
            else
            {
                if (sender is ActionButton)
                {
                    cmd = ((RoutedCommand)(((ActionButton)(sender)).Command));
                }
            }
            var selection = string.Empty;
            // For the undo and redo command names, the next action's description is passed with
            // the command name; every other command passes an empty selection.
            if (cmd.Name == "COMMAND_ZOOM_IN")
            {
                selection = this.Workspace.GetViewModel().GetUndoDescription();
            }
            else
            {
                if (cmd.Name == "COMMAND_ZOOM_OUT")
                {
                    selection = this.Workspace.GetViewModel().GetRedoDescription();
                }
            }
            this.commandToolTip.Content = CommandToolTips.GetToolTip(cmd.Name, selection);
        }

        /// <summary>
        /// Gets whether the content area is maximized.
        /// </summary>
        /// <returns></returns>
        public bool IsContentMaximized()
        {
            return this.contentMaximized;
        }

        /// <summary>
        /// Sets whether the content area is maximized.
        /// </summary>
        /// <param name="value"></param>
        private void SetContentMaximized(bool value)
        {
            this.contentMaximized = value;
        }

        /// <summary>
        /// Maximizes the tab area
        /// </summary>
        public void MaximizeContent()
        {
            // Does nothing when already maximized. The content row takes all the star space, the
            // sidebar and status rows collapse to 0, DesignTab is selected, and the sidebar is
            // notified.
            if (this.IsContentMaximized() == true)
            {
                return;
            }
            this.SetContentMaximized(true);
            this.ContentRow.Height = new GridLength(1d, GridUnitType.Star);
            this.SidebarRow.Height = new GridLength(0d);
            this.StatusRow.Height = new GridLength(0d);
            this.ModeTabs.SelectedItem = this.DesignTab;
            this.Sidebar.OnMaximized();
        }

        /// <summary>
        /// Restores the normal layout
        /// </summary>
        public void RestoreLayout(bool selectRunTab)
        {
            // Does nothing unless content is maximized. The content row goes back to a fixed 100,
            // the sidebar row takes the star space, and the status row sizes to its content; the
            // run tab is selected only on request.
            if (this.IsContentMaximized() != true)
            {
                return;
            }
            this.SetContentMaximized(false);
            this.ContentRow.Height = new GridLength(100d);
            this.SidebarRow.Height = new GridLength(1d, GridUnitType.Star);
            this.StatusRow.Height = GridLength.Auto;
            if (selectRunTab)
            {
                this.ModeTabs.SelectedItem = this.RunTab;
            }
        }

        private void HideFloatingWindowsDelayed(object state)
        {
            // Runs on a thread-pool thread, so the 100 ms sleep does not block the UI. Invoke then
            // blocks that pool thread until the UI thread has hidden the windows.
            System.Threading.Thread.Sleep(100);
            this.Dispatcher.Invoke((Action)(() =>
            {
                AppContext.HideFloatingWindows();
            }));
        }
    }
}
