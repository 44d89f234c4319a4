/*
 * Runs the application's main window: it declares the routed commands, gives some of them key
 * gestures, connects the workspace, the explorer panel and the toolbar, and sends the commands
 * bound to GuiCommand_CanExecute and GuiCommand_Executed through one name-based dispatch. Before a
 * command, a selection change or a tab change goes ahead, the explorer panel's pending edit is
 * committed with CommitEditing, and a false result stops the action. Projects are created, opened
 * and saved through NewProject, OpenPath, LoadProjectFile and SaveProject, with
 * AskUserToSaveProject run first on the interactive paths, and each is followed by title, toolbar
 * and status bar updates. The handlers share a few pieces of window state: whether the workspace
 * is expanded, the previous tab index, the input lock and the busy-indicator flag.
 * Workspace.IsReportMode decides which toolbar state and which status bar fields apply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.Engine;

namespace Editors
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : System.Windows.Window
    {
        #region Private Members

        /// <summary>
        /// Property backing field
        /// </summary>
        private ClipboardMonitor clipboardMonitor;

        /// <summary>
        /// The tab index selected before the last tab change
        /// </summary>
        private int previousTabIndex;
        /// <summary>
        /// A value indicating whether the busy indicator has been hidden since it was requested
        /// </summary>
        private bool busyIndicatorHidden;
        /// <summary>
        /// A value indicating whether the workspace tab area is expanded
        /// </summary>
        private bool workspaceExpanded;
        /// <summary>
        /// A value indicating whether window is temporarily disabled. This stops key strokes from taking effects.
        /// </summary>
        private bool inputLocked;
        /// <summary>
        /// Menu holding the recently opened files
        /// </summary>
        internal RecentFilesMenu RecentFiles;
        /// <summary>
        /// Tooltip shared by the toolbar buttons whose commands have detailed tooltips
        /// </summary>
        private System.Windows.Controls.ToolTip commandToolTip = new System.Windows.Controls.ToolTip();

        #endregion

        #region Commands

        /// <summary>
        /// Each command gets its name from a resource string and has MainWindow as its owner type.
        /// The handlers below tell commands apart by comparing Name strings, not by reference.
        /// These fields are static, so their InputGestures collections are shared by every
        /// MainWindow instance, and SetInputBindings and UpdateToolbarState add gestures to those
        /// shared collections.
        /// </summary>
        public static RoutedCommand ToggleAutoRunCommand = new RoutedCommand(ResourceStrings.Get(-272383434), typeof(MainWindow));
        public static RoutedCommand RunCommand = new RoutedCommand(ResourceStrings.Get(-272383452), typeof(MainWindow));
        public static RoutedCommand RunAllCommand = new RoutedCommand(ResourceStrings.Get(-272383442), typeof(MainWindow));
        public static RoutedCommand PreviousStepCommand = new RoutedCommand(ResourceStrings.Get(-272383266), typeof(MainWindow));
        public static RoutedCommand NextStepCommand = new RoutedCommand(ResourceStrings.Get(-272383285), typeof(MainWindow));
        public static RoutedCommand ShowInfoCommand = new RoutedCommand(ResourceStrings.Get(-272383262), typeof(MainWindow));
        public static RoutedCommand ShowOutputCommand = new RoutedCommand(ResourceStrings.Get(-272383354), typeof(MainWindow));
        /// <summary>
        /// AddTransformationCommand gets Ctrl+T in SetInputBindings, and GuiCommand_Executed
        /// answers it by showing the explorer panel's dataset list.
        /// </summary>
        public static RoutedCommand AddTransformationCommand = new RoutedCommand(ResourceStrings.Get(-272383308), typeof(MainWindow));
        public static RoutedCommand DuplicateCommand = new RoutedCommand(ResourceStrings.Get(-272383301), typeof(MainWindow));
        public static RoutedCommand ResetViewCommand = new RoutedCommand(ResourceStrings.Get(-272383659), typeof(MainWindow));
        /// <summary>
        /// RemoveTransformationCommand gets no gesture in SetInputBindings. UpdateToolbarState
        /// gives it the Delete key outside report mode and takes the key away in report mode.
        /// </summary>
        public static RoutedCommand RemoveTransformationCommand = new RoutedCommand(ResourceStrings.Get(-272419367), typeof(MainWindow));
        public static RoutedCommand SelectAllCommand = new RoutedCommand(ResourceStrings.Get(-272383673), typeof(MainWindow));
        public static RoutedCommand ManageTablesCommand = new RoutedCommand(ResourceStrings.Get(-272383628), typeof(MainWindow));
        public static RoutedCommand HelpCommand = new RoutedCommand(ResourceStrings.Get(-272383617), typeof(MainWindow));
        public static RoutedCommand FitColumnsCommand = new RoutedCommand(ResourceStrings.Get(-272383727), typeof(MainWindow));
        public static RoutedCommand BrowseCommand = new RoutedCommand(ResourceStrings.Get(-272383742), typeof(MainWindow));
        public static RoutedCommand QueryCommand = new RoutedCommand(ResourceStrings.Get(-272383693), typeof(MainWindow));
        public static RoutedCommand ResizeCommand = new RoutedCommand(ResourceStrings.Get(-272383701), typeof(MainWindow));
        public static RoutedCommand ShowLogCommand = new RoutedCommand(ResourceStrings.Get(-272383538), typeof(MainWindow));
        public static RoutedCommand ExportCommand = new RoutedCommand(ResourceStrings.Get(-272383517), typeof(MainWindow));
        public static RoutedCommand RefreshCommand = new RoutedCommand(ResourceStrings.Get(-272383615), typeof(MainWindow));
        public static RoutedCommand CloseTableCommand = new RoutedCommand(ResourceStrings.Get(-272383580), typeof(MainWindow));
        /// <summary>
        /// UndoCommand and RedoCommand use Ctrl+Z and Ctrl+Y. When executed they run InsertRow and
        /// InsertColumn, which step the workspace presenter back or forward one action.
        /// </summary>
        public static RoutedCommand UndoCommand = new RoutedCommand(ResourceStrings.Get(-272407957), typeof(MainWindow));
        public static RoutedCommand RedoCommand = new RoutedCommand(ResourceStrings.Get(-272408034), typeof(MainWindow));
        public static RoutedCommand InsertRowCommand = new RoutedCommand(ResourceStrings.Get(-272383905), typeof(MainWindow));
        public static RoutedCommand InsertColumnCommand = new RoutedCommand(ResourceStrings.Get(-272383927), typeof(MainWindow));
        public static RoutedCommand ShowDataCommand = new RoutedCommand(ResourceStrings.Get(-272383878), typeof(MainWindow));
        /// <summary>
        /// DeleteCommand has the Delete gesture only in report mode. UpdateToolbarState moves that
        /// one Delete gesture between this command and RemoveTransformationCommand.
        /// </summary>
        public static RoutedCommand DeleteCommand = new RoutedCommand(ResourceStrings.Get(-272383984), typeof(MainWindow));
        public static RoutedCommand ExportTableCommand = new RoutedCommand(ResourceStrings.Get(-272383991), typeof(MainWindow));
        public static RoutedCommand SortCommand = new RoutedCommand(ResourceStrings.Get(-272383941), typeof(MainWindow));
        public static RoutedCommand ShowSettingsCommand = new RoutedCommand(ResourceStrings.Get(-272383957), typeof(MainWindow));
        public static RoutedCommand CopyCellCommand = new RoutedCommand(ResourceStrings.Get(-272408053), typeof(MainWindow));
        public static RoutedCommand OpenDocumentationCommand = new RoutedCommand(ResourceStrings.Get(-272383803), typeof(MainWindow));
        public static RoutedCommand ShowAboutCommand = new RoutedCommand(ResourceStrings.Get(-272383757), typeof(MainWindow));
        public static RoutedCommand ShowHelpCommand = new RoutedCommand(ResourceStrings.Get(-272383770), typeof(MainWindow));
        public static RoutedCommand ShowLicenseCommand = new RoutedCommand(ResourceStrings.Get(-272383767), typeof(MainWindow));
        public static RoutedCommand SendFeedbackCommand = new RoutedCommand(ResourceStrings.Get(-272383868), typeof(MainWindow));
        public static RoutedCommand CheckUpdatesCommand = new RoutedCommand(ResourceStrings.Get(-272383818), typeof(MainWindow));
        #endregion

        /// <summary>
        /// Property getter of backing field
        /// </summary>
        public ClipboardMonitor GetClipboardMonitor()
        {
            // Returns null until MainWindow_Loaded creates the monitor, because the constructor
            // does not set it.
            return this.clipboardMonitor;
        }
        /// <summary>
        /// Property setter of backing field
        /// </summary>
        private void SetClipboardMonitor(ClipboardMonitor value)
        {
            // Only called from MainWindow_Loaded, which creates the single monitor that OnClosing
            // later disposes.
            this.clipboardMonitor = value;
        }

        /// <summary>
        /// Constructor - initializes the component and the window state
        /// </summary>
        public MainWindow()
        {
            // Must run first, because every later step uses named elements built from the XAML,
            // such as Workspace, ExplorerPanel, MainTabs and the grid columns.
            this.InitializeComponent();

            //Set the application icon
            Icon = AppActions.GetMainWindowIcon();

            StartupService.ResetStatus(false, null);
            // Fills the about texts from the application's assembly information before the window
            // is shown.
            SetAboutControl();
            // This line and the next link the explorer panel and the workspace in both directions:
            // the explorer gets the workspace as its selection source, and the workspace uses the
            // explorer as its properties pane.
            ExplorerPanel.SetSelection(Workspace);
            Workspace.SetPropertiesPane(ExplorerPanel);
            // Gestures are added once per window construction. The shared Delete gesture is not
            // added here; UpdateToolbarState adds it, depending on the mode.
            SetInputBindings();
            // Restores window state, bounds and side bar width from settings before the window
            // appears, so the first layout already uses the saved sizes.
            SetWorkspace();
            // Creates RecentFiles. It must run before any load or save path, because
            // LoadProjectFile and SaveProject call RecentFiles.Add and LoadProjectFile's error
            // path calls RecentFiles.Remove.
            SetMenuItems();
            // The status bar refresh is deferred instead of run now. RefreshStatusBar returns at
            // once while the workspace has no project, and MainWindow_Loaded only sets the first
            // project later through OpenStartupProject.
            AutoRunService.RunDeferred(new Action(RefreshStatusBar));
        }

        /// <summary>
        /// Stop program from closing if project is changed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // In debug mode the whole block is skipped: no save prompt, no disposal and no
            // settings save, and the window closes at once.
            if (!AppActions.IsDebugMode())
            {
                // Tabs are cleared and the workspace object is deselected before the prompt. If
                // the user then cancels, the window stays open with those tabs already cleared.
                Workspace.ClearTabs();
                Workspace.DeselectWorkspaceObject();
                // A false result means the user chose Cancel or the save failed, so e.Cancel keeps
                // the window open and nothing is disposed.
                if (!AskUserToSaveProject())
                {
                    e.Cancel = true;
                    return;
                }
                // Disposal and the settings save happen only after the prompt has let the close go
                // ahead.
                ExplorerPanel.Dispose();
                GetClipboardMonitor().Dispose();
                SaveWindowSettings();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Checks container dimension changed event and adjust widths accordingly
        /// </summary>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The side bar may take whatever width is left after the splitter and the content
            // column's minimum. For example, a 1000 wide window with a 5 wide splitter and a 400
            // minimum content width gives a maximum of 595. Math.Max keeps the value at 0 when the
            // window is narrower than splitter plus content minimum.
            double maxWidth = Math.Max(0d, e.NewSize.Width - SplitterColumn.ActualWidth - ContentColumn.MinWidth);
            SideBarColumn.MaxWidth = maxWidth;
            // The width is clamped only when the current side bar no longer fits. Continuing the
            // example, a 700 wide side bar needs 700 + 5 + 400 = 1105, which is more than 1000, so
            // its width becomes 595. A side bar that fits keeps its width.
            if (e.NewSize.Width < SideBarColumn.ActualWidth + SplitterColumn.ActualWidth + ContentColumn.MinWidth)
            {
                SideBarColumn.Width = new System.Windows.GridLength(maxWidth);
            }
        }

        /// <summary>
        /// Performs post UI load operations
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // From here on GetClipboardMonitor returns this monitor instead of null.
            SetClipboardMonitor(new ClipboardMonitor(this));

            // Tooltips are attached after load, because the method walks the logical children of
            // MainTabs to find the toolbar buttons.
            SetMenuToolbarTooltips();
            // Sets the first project: either the file named in the startup arguments, or a new
            // empty project.
            OpenStartupProject();
            // Refreshes the status bar now that a project exists.
            RefreshStatusBar();

            WpfUtil.DoEvents();

            // The application host is told only after the startup project is in place and the
            // status bar has been refreshed.
            ApplicationHost.OnMainWindowLoaded();
        }

        /// <summary>
        /// Switches the window to the report tab
        /// </summary>
        public void ActivateReportMode()
        {
            // Returns early if already in report mode, so repeated calls don't rerun the layout
            // and refresh steps.
            if (Workspace.IsReportMode())
            {
                return;
            }
            // The handler is detached while SelectedIndex changes, so
            // TabWorkspace_SelectedIndexChanged does not run. That handler would commit editing,
            // expand or restore the side bar and queue a delayed refresh. Index 4 is the tab that
            // TabWorkspace_SelectedIndexChanged treats as report mode. previousTabIndex keeps its
            // old value here.
            MainTabs.SelectionChanged -= TabWorkspace_SelectedIndexChanged;
            MainTabs.SelectedIndex = 4;
            MainTabs.SelectionChanged += TabWorkspace_SelectedIndexChanged;

            // Report mode is set before the toolbar and status bar updates, because both read
            // Workspace.IsReportMode to choose what to show.
            Workspace.SetReportMode(true);

            UpdateToolbarState();
            RefreshStatusBar();
            ExplorerPanel.RefreshEditor();
            // The layout is applied last, after the editor has been refreshed for report mode.
            AppActions.ApplyReportLayout();
        }

        /// <summary>
        /// Switches the window to the design tab
        /// </summary>
        public void ActivateDesignMode()
        {
            // Returns early if already in design mode, mirroring ActivateReportMode.
            if (!Workspace.IsReportMode())
            {
                return;
            }
            // Same detach and reattach pattern as ActivateReportMode, so the programmatic switch
            // to index 1 does not run the tab change handler.
            MainTabs.SelectionChanged -= TabWorkspace_SelectedIndexChanged;
            MainTabs.SelectedIndex = 1;
            MainTabs.SelectionChanged += TabWorkspace_SelectedIndexChanged;

            Workspace.SetReportMode(false);

            UpdateToolbarState();
            RefreshStatusBar();
            ExplorerPanel.RefreshEditor();
            // The design layout is applied after the mode flag and the refreshes, in the same
            // order as ActivateReportMode.
            AppActions.ApplyDesignLayout();
        }

        /// <summary>
        /// Opens a file dropped on the workspace
        /// </summary>
        private void OnWorkspaceFileDropped(object sender, FileDroppedArgs e)
        {
            // The drop point becomes the position argument. OpenPath uses it only when the dropped
            // path is imported as a table, and ignores it for project files.
            OpenFile(e.GetFilePath(), new Nullable<Point>(e.GetDropPoint()));
        }

        /// <summary>
        /// Called when the active cell of the workspace changes
        /// </summary>
        private void OnWorkspacePanelActiveTransformationChanged(object sender, EventArgs e)
        {
            // The active transformation changed, so the status bar, the toolbar state and the
            // active-cell display are all updated from the new selection.
            RefreshStatusBar();
            UpdateToolbarState();
            AppActions.ShowActiveCell(Workspace.GetActiveCell(), Workspace.GetActiveColumnFormat());
        }

        /// <summary>
        /// Commits the editor before the workspace selection changes and then selects the new item
        /// </summary>
        private void OnWorkspaceSelectionChanging(object sender, SelectionChangingArgs e)
        {
            // The requested item is logged before the commit, so the log also records selections
            // that end up cancelled.
            ErrorLogger.LogSelection(e.GetNewItem());
            System.Tuple<WorkspaceTableControl, ColumnDataGrid, int, int> tuple;
            Morph.CSContracts.Charting.Series series;
            Morph.CSContracts.Charting.Category category;
            // Because && binds tighter than ||, this is true when the new item is the already
            // selected TabContainer, or when the new item is null while the transformation list is
            // shown. The value is passed to CommitEditing.
            bool isSelectedTab = e.GetNewItem() is TabContainer && (object)Workspace.GetSelectedTabItem() == e.GetNewItem() ||
                e.GetNewItem() == null && ExplorerPanel.IsTransformationListShown();
            // CommitEditing returns a nullable bool. Any value, true or false, cancels the default
            // selection change. Null leaves e.Cancel false and the change goes ahead normally.
            // False cancels and selects nothing. True cancels the default change, and the branches
            // below then make the selection themselves.
            Nullable<bool> committed = ExplorerPanel.CommitEditing(isSelectedTab);
            e.Cancel = committed.HasValue;
            Morph.CSContracts.Chart chart;
            if (committed == true)
            {
                // The type checks run top to bottom and the first match returns. A transformation
                // is selected and the transformation-selected flag is set to true.
                if (e.GetNewItem() is TransformationBase)
                {
                    Workspace.SelectTransformation((TransformationBase)e.GetNewItem());
                    Workspace.SetTransformationSelected(true);
                    return;
                }
                if (e.GetNewItem() is WorkspaceTableControl)
                {
                    // The table control is selected as a workspace object, and the
                    // transformation-selected flag is cleared. The chart and tab branches below
                    // leave that flag as it is.
                    Workspace.SelectObjectControl((WorkspaceObjectControl)(WorkspaceTableControl)e.GetNewItem());
                    Workspace.SetTransformationSelected(false);
                    return;
                }
                if (e.GetNewItem() is WorkspaceChartControl)
                {
                    Workspace.SelectObjectControl((WorkspaceObjectControl)(WorkspaceChartControl)e.GetNewItem());
                    return;
                }
                if (e.GetNewItem() is TabContainer)
                {
                    Workspace.SelectTabItem((TabContainer)e.GetNewItem());
                    return;
                }
                if (e.GetNewItem() is ChartObjectControl)
                {
                    // A ChartObjectControl is added to the workspace as an item, not selected as
                    // an object control.
                    Workspace.AddWorkspaceItem((ChartObjectControl)e.GetNewItem());
                    return;
                }
                // The tuple carries the table control, its ColumnDataGrid and two integers, which
                // go unchanged to SelectCell. The table is selected first, then the cell, then the
                // grid gets focus.
                if (e.GetNewItem() is System.Tuple<WorkspaceTableControl, ColumnDataGrid, int, int>)
                {
                    tuple = (System.Tuple<WorkspaceTableControl, ColumnDataGrid, int, int>)e.GetNewItem();
                    Workspace.SelectObjectControl((WorkspaceObjectControl)tuple.Item1);
                    tuple.Item2.SelectCell(tuple.Item3, tuple.Item4);
                    tuple.Item2.SetGridFocus(true);
                    return;
                }
                if (e.GetNewItem() is Morph.CSContracts.Chart)
                {
                    // A chart model object is resolved to its control in the active workspace
                    // through FindObjectControl. SelectElement(null) then clears any series or
                    // category selection inside the chart.
                    chart = (Morph.CSContracts.Chart)e.GetNewItem();
                    Workspace.SelectObjectControl(Workspace.GetActiveWorkspace().FindObjectControl((Morph.CSContracts.ModelObject)chart));
                    Workspace.GetActiveChartControl().SelectElement(null);
                    return;
                }
                if (e.GetNewItem() is Morph.CSContracts.Charting.Series)
                {
                    // A series or category selects the control of its parent chart, then selects
                    // that element inside the active chart control.
                    series = (Morph.CSContracts.Charting.Series)e.GetNewItem();
                    Workspace.SelectObjectControl(Workspace.GetActiveWorkspace().FindObjectControl((Morph.CSContracts.ModelObject)series.Chart));
                    Workspace.GetActiveChartControl().SelectElement(series);
                    return;
                }
                if (e.GetNewItem() is Morph.CSContracts.Charting.Category)
                {
                    category = (Morph.CSContracts.Charting.Category)e.GetNewItem();
                    Workspace.SelectObjectControl(Workspace.GetActiveWorkspace().FindObjectControl((Morph.CSContracts.ModelObject)category.Chart));
                    Workspace.GetActiveChartControl().SelectElement(category);
                    return;
                }
                // A null item deselects the workspace object. An item of any type not tested here
                // is left with the default change cancelled and nothing selected.
                if (e.GetNewItem() == null)
                {
                    Workspace.SelectObjectControl((WorkspaceObjectControl)null);
                }
            }
        }

        /// <summary>
        /// Cancels a workspace tab change if the editor can't be committed
        /// </summary>
        private void OnWorkspacePanelActiveTransformationChanging(object sender, SelectionChangingArgs e)
        {
            SelectionChangingArgs selectionChangingArgs = e;
            // Unlike OnWorkspaceSelectionChanging, only a false result cancels here. Null and true
            // both let the change go ahead.
            Nullable<bool> committed = ExplorerPanel.CommitEditing(false);
            selectionChangingArgs.Cancel = committed == false;
        }

        /// <summary>
        /// Asks for confirmation before a workspace tab with model objects is removed
        /// </summary>
        private void OnWorkspaceTabRemoving(object sender, SelectionChangingArgs e)
        {
            // The item is cast straight to TabContainer, so this handler expects only tab items.
            TabContainer tabItem = (TabContainer)e.GetNewItem();
            // The pending edit is committed only when the tab being removed is not the selected
            // one; a false result cancels the removal.
            if ((object)tabItem != (object)Workspace.GetSelectedTabItem())
            {
                SelectionChangingArgs selectionChangingArgs = e;
                Nullable<bool> committed = ExplorerPanel.CommitEditing(false);
                selectionChangingArgs.Cancel = committed == false;
            }
            // The confirmation appears only if the removal is still allowed and the tab holds
            // model objects. Answering no cancels the removal, and a tab with no model objects is
            // removed without asking.
            if (!e.Cancel && tabItem.GetTab().HasModelObjects)
            {
                e.Cancel = !MessageBoxUtil.YesNoMessageBox(ResourceStrings.Get(-272383835), null);
            }
        }

        /// <summary>
        /// Workspace item changed event handler
        /// </summary>
        private void OnWorkspaceItemChanged(object sender, ItemEventArgs e)
        {
            // Any change to a workspace item can change counts, titles or dataset sizes shown in
            // the status bar.
            RefreshStatusBar();
        }

        /// <summary>
        /// Workspace content changed event handler
        /// </summary>
        private void OnWorkspaceContentChanged(object sender, EventArgs e)
        {
            // A content change can change the table and transformation counts, so the status bar
            // is rebuilt.
            RefreshStatusBar();
        }

        /// <summary>
        /// Lets the explorer panel fill the whole workspace area
        /// </summary>
        private void ExplorerPanel_Expanded(object sender, EventArgs e)
        {
            // The explorer is taken out of the host grid and the host out of the dock before the
            // explorer is added to the dock. A WPF element can have only one logical parent, so it
            // must leave its old parent before it is added to a new one.
            WorkspaceHost.Children.Remove(ExplorerPanel);
            WorkspaceDock.Children.Remove(WorkspaceHost);
            WorkspaceDock.Children.Add(ExplorerPanel);
            // The report layout is used while the explorer fills the workspace area.
            AppActions.ApplyReportLayout();
        }

        /// <summary>
        /// Puts the explorer panel back into the side bar
        /// </summary>
        private void ExplorerPanel_Collapsed(object sender, EventArgs e)
        {
            // Reverses ExplorerPanel_Expanded: the explorer leaves the dock, the host goes back
            // in, and the explorer goes back into the host at cell 0,0 with a span of one row and
            // one column.
            WorkspaceDock.Children.Remove(ExplorerPanel);
            WorkspaceDock.Children.Add(WorkspaceHost);
            WpfUtil.AddToGrid(ExplorerPanel, WorkspaceHost, 0, 0, 1, 1);
            // The design layout is reapplied only when the selected tab is neither index 0 nor
            // index 4. For those two indexes, TabWorkspace_SelectedIndexChanged expands the
            // workspace or turns on report mode.
            if (!HelperUtil.IsOneOf(MainTabs.SelectedIndex, new object[] { 0, 4 }))
            {
                AppActions.ApplyDesignLayout();
            }
        }

        /// <summary>
        /// Event called when workspace container is changed
        /// </summary>
        private void TabWorkspace_SelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            bool wasReportMode;
            // The pending edit is committed only when moving onto tab 0 or tab 4. isFirstTab is
            // passed as the keep-selection argument, so it is true only for tab 0.
            if (HelperUtil.IsOneOf(MainTabs.SelectedIndex, new object[] { 0, 4 }))
            {
                bool isFirstTab = MainTabs.SelectedIndex == 0;
                Nullable<bool> committed = ExplorerPanel.CommitEditing(isFirstTab);
                if (committed == false)
                {
                    // A failed commit puts the previous tab back. Setting SelectedIndex raises
                    // SelectionChanged again, so this handler runs once more with the old index
                    // before this call returns.
                    MainTabs.SelectedIndex = previousTabIndex;
                    return;
                }
            }
            // Tab 0 lets the tab area fill the window. Any other tab restores the side bar without
            // forcing the secondary tab.
            if (MainTabs.SelectedIndex == 0)
            {
                ExpandWorkspace();
            }
            else
            {
                RestoreSideBar(false);
            }
            // The old mode is captured first, so the status bar and editor refresh only on a real
            // switch between report and design mode, and only when a project is loaded.
            wasReportMode = Workspace.IsReportMode();
            Workspace.SetReportMode(MainTabs.SelectedIndex == 4);
            UpdateToolbarState();
            if (Workspace.IsReportMode() != wasReportMode && Workspace.GetProject() != null)
            {
                RefreshStatusBar();
                ExplorerPanel.RefreshEditor();
            }

            // Both delayed refreshes run on a thread pool thread, sleep 100 ms and then return to
            // the UI thread. The status refresh is used in report mode or when the workspace is
            // expanded; the workspace refresh is used otherwise.
            if (Workspace.IsReportMode() || workspaceExpanded)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(DelayedStatusRefresh));
            }
            else
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(DelayedWorkspaceRefresh));
            }
            // Recorded last, so a later failed commit can revert to the tab that was current after
            // this change completed.
            previousTabIndex = MainTabs.SelectedIndex;
        }

        /// <summary>
        /// Key gestures of commands that have no association in the GUI
        /// </summary>
        private void SetInputBindings()
        {
            // These gestures go into the static command objects, so every window instance shares
            // them. Ctrl+C here belongs to CopyCellCommand, which GuiCommand_CanExecute enables
            // only when Workspace.CanCopyCell is true.
            AddTransformationCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));
            BrowseCommand.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control));
            RunCommand.InputGestures.Add(new KeyGesture(Key.F5));
            RunAllCommand.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.Control));
            PreviousStepCommand.InputGestures.Add(new KeyGesture(Key.F6));
            NextStepCommand.InputGestures.Add(new KeyGesture(Key.F7));
            UndoCommand.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control));
            RedoCommand.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));
            CopyCellCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));
            DuplicateCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
            ManageTablesCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control));
            QueryCommand.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));
            OpenDocumentationCommand.InputGestures.Add(new KeyGesture(Key.F8));
            ShowHelpCommand.InputGestures.Add(new KeyGesture(Key.F1));
        }

        /// <summary>
        /// Checks if command can be executed
        /// </summary>
        private void GuiCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            //Prior to showing the window, command can't be executed
            if (!this.IsInitialized)
            {
                // Leaving the method without setting CanExecute keeps it at its default of false,
                // so every command is disabled until the window is initialized.
                return;
            }

            // Read once up front. Only the RemoveTransformationCommand branch uses it.
            bool isExplorerExpanded = ExplorerPanel.GetExpanded();
            // Commands are matched by Name. This also lets commands declared elsewhere, whose
            // names come from ResourceStrings.Get, be handled here, such as the one that
            // GuiCommand_Executed sends to SaveProject(false).
            string CommandName = ((RoutedCommand)e.Command).Name;
            // The command that GuiCommand_Executed maps to SaveProject(false) is enabled only when
            // a project exists and has unsaved changes.
            if (CommandName == ResourceStrings.Get(-272382091))
            {
                e.CanExecute = Workspace.GetProject() != null && Workspace.GetProject().IsChanged;
            }
            else if (CommandName == RunCommand.Name)
            {
                // Run is enabled while at least one transformation lacks valid output. Once all
                // outputs are valid it is disabled.
                e.CanExecute = !MorphUtil.IsOutputValidInAllTransformations(Workspace.GetProject());
            }
            else if (CommandName == RunAllCommand.Name || CommandName == ShowInfoCommand.Name || CommandName == ShowOutputCommand.Name)
            {
                // RunAll, ShowInfo and ShowOutput need a project with at least one model object. A
                // null or empty ModelObjects list disables them.
                e.CanExecute = Workspace.GetProject() != null && !CollectionUtil.IsListNullOrEmpty(Workspace.GetProject().ModelObjects);
            }
            else if (CommandName == UndoCommand.Name)
            {
                e.CanExecute = Workspace.CanUndoAction();
            }
            else if (CommandName == RedoCommand.Name)
            {
                e.CanExecute = Workspace.CanRedoAction();
            }
            else if (CommandName == CopyCellCommand.Name)
            {
                e.CanExecute = Workspace.CanCopyCell();
            }
            else if (CommandName == RemoveTransformationCommand.Name)
            {
                // Also disabled while the explorer is expanded over the workspace, even when an
                // active object exists.
                e.CanExecute = Workspace.HasActiveWorkspaceObject() && !isExplorerExpanded;
            }
            else if (CommandName == SelectAllCommand.Name)
            {
                e.CanExecute = Workspace.CanEditTableTitle();
            }
            else if (CommandName == ManageTablesCommand.Name)
            {
                e.CanExecute = Workspace.CanMergeTabs();
            }
            else if (CommandName == BrowseCommand.Name)
            {
                // Browse needs a selected transformation whose output is valid.
                e.CanExecute = Workspace.GetSelectedTransformation() != null && Workspace.GetSelectedTransformation().IsOutputValid;
            }
            else if (CommandName == HelpCommand.Name)
            {
                // HelpCommand is enabled by the workspace's paste check, and GuiCommand_Executed
                // answers it with FindTransformations.
                e.CanExecute = Workspace.CanPasteTransformations();
            }
            else if (CommandName == FitColumnsCommand.Name)
            {
                e.CanExecute = Workspace.CanFitColumns();
            }
            else if (CommandName == QueryCommand.Name)
            {
                e.CanExecute = Workspace.HasTables();
            }
            else if (CommandName == ResizeCommand.Name)
            {
                // ResizeCommand is enabled when the selected transformation is editable, and
                // GuiCommand_Executed answers it with DeleteSelectedTransformation.
                e.CanExecute = Workspace.IsSelectedTransformationEditable();
            }
            else if (CommandName == ShowLogCommand.Name)
            {
                e.CanExecute = Workspace.CanMoveTransformationLeft();
            }
            else if (CommandName == ExportCommand.Name)
            {
                e.CanExecute = Workspace.CanMoveTransformationRight();
            }
            else if (CommandName == RefreshCommand.Name)
            {
                e.CanExecute = Workspace.CanDeriveFromTransformation();
            }
            else if (CommandName == CloseTableCommand.Name)
            {
                e.CanExecute = Workspace.CanCollapseDerivedTable();
            }
            else if (CommandName == InsertRowCommand.Name)
            {
                e.CanExecute = Workspace.CanScrollWorkspaceLeft();
            }
            else if (CommandName == InsertColumnCommand.Name)
            {
                e.CanExecute = Workspace.CanScrollWorkspaceRight();
            }
            else if (CommandName == DeleteCommand.Name)
            {
                // DeleteCommand needs a report object, which matches it owning the Delete key only
                // in report mode.
                e.CanExecute = Workspace.HasReportObject();
            }
            else
            {
                // Any command without a branch above is always enabled, including ones not
                // declared in this class.
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Executes commands
        /// </summary>
        private void GuiCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Execution runs in stages: apply pending property changes for the two save paths,
            // validate before running, commit the explorer edit, collapse the explorer, dispatch
            // by name, then ask WPF to recheck all commands. A failed check in an early stage
            // returns before any later stage.
            string CommandName = ((RoutedCommand)e.Command).Name;
            // The two resource-named commands that GuiCommand_Executed sends to SaveProject(false)
            // and SaveProject(true) must first apply open transformation property changes. If
            // ApplyChanges fails, nothing is saved. This condition reads
            // Workspace.GetProject().AutoRun without a null check.
            if (HelperUtil.IsOneOf(CommandName, new object[] { ResourceStrings.Get(-272382091), ResourceStrings.Get(-272382088) }) && ExplorerPanel.IsTransformationPropertiesShown() && !ExplorerPanel.GetTransformationProperties().ApplyChanges(false, false, Workspace.GetProject().AutoRun))
            {
                return;
            }
            // Run, RunAll, and ToggleAutoRun when it is about to switch auto-run on (AutoRun
            // currently false), need open properties applied with a first argument of true and a
            // valid current editor. Otherwise the run does not start.
            if (HelperUtil.IsOneOf(CommandName, new object[] { RunCommand.Name, RunAllCommand.Name }) || CommandName == ToggleAutoRunCommand.Name && !Workspace.GetProject().AutoRun)
            {
                if (ExplorerPanel.IsTransformationPropertiesShown() && !ExplorerPanel.GetTransformationProperties().ApplyChanges(true, false, Workspace.GetProject().AutoRun))
                {
                    return;
                }
                if (ExplorerPanel.CanEditTransformationList() && !ExplorerPanel.IsCurrentEditorValid())
                {
                    return;
                }
            }
            // Every command except the nine listed commits the explorer edit first; a false result
            // aborts. The nine listed skip the commit. keepSelection is true only for ShowInfo,
            // NextStep, PreviousStep and ShowOutput.
            if (!HelperUtil.IsOneOf(CommandName, new object[] { UndoCommand.Name, RedoCommand.Name, RemoveTransformationCommand.Name, ResizeCommand.Name, ShowHelpCommand.Name, InsertRowCommand.Name, InsertColumnCommand.Name, FitColumnsCommand.Name, ToggleAutoRunCommand.Name }))
            {
                bool keepSelection = HelperUtil.IsOneOf(CommandName, new object[] { ShowInfoCommand.Name, NextStepCommand.Name, PreviousStepCommand.Name, ShowOutputCommand.Name });
                Nullable<bool> committed = ExplorerPanel.CommitEditing(keepSelection);
                if (committed == false)
                {
                    return;
                }
            }
            // Undo and Redo collapse the explorer unless the action they are about to replay
            // belongs to an SQL import. Every other command always collapses it.
            if (CommandName == UndoCommand.Name)
            {
                if (ShouldCollapseEditorBeforeUndo())
                {
                    ExplorerPanel.SetExpanded(false);
                }
            }
            else if (CommandName == RedoCommand.Name)
            {
                if (ShouldCollapseEditorBeforeRedo())
                {
                    ExplorerPanel.SetExpanded(false);
                }
            }
            else
            {
                ExplorerPanel.SetExpanded(false);
            }

            // The first four branches match names from resource strings and lead to NewProject,
            // OpenProjectFromDialog, SaveProject(false) and SaveProject(true).
            // RestoreSideBar(true) runs after NewProject even when the user cancelled the save
            // prompt and NewProject returned early.
            if (CommandName == ResourceStrings.Get(-272382099))
            {
                NewProject();
                RestoreSideBar(true);
            }
            else if (CommandName == ResourceStrings.Get(-272432154))
            {
                OpenProjectFromDialog();
            }
            else if (CommandName == ResourceStrings.Get(-272382091))
            {
                SaveProject(false);
            }
            else if (CommandName == ResourceStrings.Get(-272382088))
            {
                SaveProject(true);
            }
            else if (CommandName == ToggleAutoRunCommand.Name)
            {
                // Toggles the project's auto-run flag and starts or stops the auto-run service to
                // match.
                AutoRunClicked();
            }
            else if (CommandName == RunCommand.Name)
            {
                // Run passes false and RunAll passes true to SetAutoRunState, which logs the run
                // and hands the flag to AutoRunService.Run.
                SetAutoRunState(false);
            }
            else if (CommandName == RunAllCommand.Name)
            {
                SetAutoRunState(true);
            }
            else if (CommandName == PreviousStepCommand.Name)
            {
                // PreviousStepCommand opens the options dialog, and NextStepCommand opens the data
                // connectors dialog through CloseAllPanels.
                OpenPreferences();
            }
            else if (CommandName == NextStepCommand.Name)
            {
                CloseAllPanels();
            }
            else if (CommandName == ShowInfoCommand.Name)
            {
                // ShowInfoCommand opens the project's documentation URL through
                // GenerateActivePageHelp, and ShowOutputCommand validates and publishes through
                // PublishProject.
                GenerateActivePageHelp();
            }
            else if (CommandName == ShowOutputCommand.Name)
            {
                PublishProject();
            }
            else if (CommandName == AddTransformationCommand.Name)
            {
                ExplorerPanel.ShowDatasetList();
            }
            else if (CommandName == RemoveTransformationCommand.Name)
            {
                // RemoveTransformationCommand starts editing the active workspace object.
                Workspace.EditActiveObject();
            }
            else if (CommandName == DuplicateCommand.Name)
            {
                Workspace.AddDerivedTable();
            }
            else if (CommandName == ResetViewCommand.Name)
            {
                Workspace.AddChart();
            }
            else if (CommandName == SelectAllCommand.Name)
            {
                Workspace.StartTitleEdit();
            }
            else if (CommandName == ManageTablesCommand.Name)
            {
                Workspace.MergeTabs();
            }
            else if (CommandName == HelpCommand.Name)
            {
                FindTransformations();
            }
            else if (CommandName == FitColumnsCommand.Name)
            {
                // GetActiveTableControl is dereferenced directly. GuiCommand_CanExecute allows
                // this command only when Workspace.CanFitColumns is true.
                Workspace.GetActiveTableControl().FitColumns();
            }
            else if (CommandName == BrowseCommand.Name)
            {
                // Adds a sandbox table with no source transformation and no position.
                Workspace.AddSandboxTableAt((TransformationBase)null, default(Nullable<Point>));
            }
            else if (CommandName == QueryCommand.Name)
            {
                Workspace.ResetPropertiesState();
            }
            else if (CommandName == ResizeCommand.Name)
            {
                // ResizeCommand deletes the selected transformation; CanExecute gates it on the
                // transformation being editable.
                Workspace.DeleteSelectedTransformation();
            }
            else if (CommandName == ShowLogCommand.Name)
            {
                Workspace.MoveTransformationLeft();
            }
            else if (CommandName == ExportCommand.Name)
            {
                Workspace.MoveTransformationRight();
            }
            else if (CommandName == RefreshCommand.Name)
            {
                Workspace.DeriveTableFromTransformation();
            }
            else if (CommandName == CloseTableCommand.Name)
            {
                Workspace.CollapseDerivedTable();
            }
            else if (CommandName == UndoCommand.Name)
            {
                // UndoCommand calls InsertRow, which undoes the presenter's last action, and
                // RedoCommand calls InsertColumn, which redoes the presenter's last undone action.
                InsertRow();
            }
            else if (CommandName == RedoCommand.Name)
            {
                InsertColumn();
            }
            else if (CommandName == InsertRowCommand.Name)
            {
                // InsertRowCommand and InsertColumnCommand scroll the workspace left and right.
                // Their CanExecute checks test whether each scroll is possible.
                Workspace.ScrollWorkspaceLeft();
            }
            else if (CommandName == InsertColumnCommand.Name)
            {
                Workspace.ScrollWorkspaceRight();
            }
            else if (CommandName == ShowDataCommand.Name)
            {
                ExplorerPanel.ShowDefaultEditor();
            }
            else if (CommandName == DeleteCommand.Name)
            {
                Workspace.RemoveSelectedReportObject();
            }
            else if (CommandName == ExportTableCommand.Name)
            {
                Workspace.ExportActiveTable();
            }
            else if (CommandName == SortCommand.Name)
            {
                Workspace.SortActiveTable();
            }
            else if (CommandName == ShowSettingsCommand.Name)
            {
                // Opens the settings dialog. This command has no CanExecute branch, so it is
                // always enabled.
                SettingsDialog.Open();
            }
            else if (CommandName == CopyCellCommand.Name)
            {
                // Copies the active cell. Enabled only when Workspace.CanCopyCell is true, and
                // bound to Ctrl+C.
                Workspace.GetActiveTableControl().CopyCell();
            }
            else if (CommandName == OpenDocumentationCommand.Name)
            {
                // OpenDocumentationCommand (F8) calls OpenOnlineHelp, which opens the query editor
                // with no query.
                OpenOnlineHelp();
            }
            else if (CommandName == ShowAboutCommand.Name)
            {
                AppActions.ShowAbout();
            }
            else if (CommandName == ShowHelpCommand.Name)
            {
                AppActions.ShowHelp();
            }
            else if (CommandName == ShowLicenseCommand.Name)
            {
                ShowApplicationInfo();
            }
            else if (CommandName == SendFeedbackCommand.Name)
            {
                // SendFeedbackCommand calls BrowseAppDirectory, which opens a file from the
                // examples directory.
                BrowseAppDirectory();
            }
            else if (CommandName == CheckUpdatesCommand.Name)
            {
                CheckForUpdates();
            }
            // InvalidateRequerySuggested makes WPF rerun CanExecute for every command, so button
            // states follow the new state. Together with the status bar refresh it runs only when
            // no earlier check returned.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            RefreshStatusBar();
        }

        /// <summary>
        /// Updates the auto-run image, the model button and the Delete key gesture
        /// </summary>
        private void UpdateToolbarState()
        {
            // The auto-run image is updated only when a project exists. The mode-dependent parts
            // below run either way.
            if (Workspace.GetProject() != null)
            {
                AutoRunButton.Image = Workspace.GetProject().AutoRun ? AppActions.GetImage(ResourceStrings.Get(-272382200)) : AppActions.GetImage(ResourceStrings.Get(-272382185));
            }
            if (Workspace.IsReportMode())
            {
                // In report mode the model button's label and image depend on whether the selected
                // report object is a ReportModelObject.
                bool isReportObject = (object)Workspace.GetSelectedReportObject() is ReportModelObject;
                ModelButton.Label = isReportObject ? ResourceStrings.Get(-272381998) : ResourceStrings.Get(-272382176);
                ModelButton.Image = isReportObject ? AppActions.GetImage(ResourceStrings.Get(-272381979)) : AppActions.GetImage(ResourceStrings.Get(-272382014));
                // The single Delete gesture moves to DeleteCommand in report mode and to
                // RemoveTransformationCommand otherwise. The count checks make repeated calls
                // idempotent: a gesture is removed only when present and added only when absent,
                // so neither command ever holds two. RemoveAt(0) removes the Delete gesture
                // because neither command gets another gesture in SetInputBindings.
                if (RemoveTransformationCommand.InputGestures.Count == 1)
                {
                    RemoveTransformationCommand.InputGestures.RemoveAt(0);
                }
                if (DeleteCommand.InputGestures.Count == 0)
                {
                    DeleteCommand.InputGestures.Add(new KeyGesture(Key.Delete));
                }
            }
            else
            {
                if (DeleteCommand.InputGestures.Count == 1)
                {
                    DeleteCommand.InputGestures.RemoveAt(0);
                }
                if (RemoveTransformationCommand.InputGestures.Count == 0)
                {
                    RemoveTransformationCommand.InputGestures.Add(new KeyGesture(Key.Delete));
                }
            }
        }

        /// <summary>
        /// Opens the file given on start-up or creates a new project
        /// </summary>
        private void OpenStartupProject()
        {
            // A file is opened only when the startup arguments ask for it and name a non-empty
            // path. Otherwise a new project is created.
            if (AppActions.GetStartupArguments().IsOpenFileRequested() && !string.IsNullOrEmpty(AppActions.GetStartupArguments().GetFilePath()))
            {
                // The side bar is restored with the secondary tab selected before the file opens.
                // OpenPath is called with IsStartup and RunAfterOpen set to true and no position.
                RestoreSideBar(true);
                OpenPath(AppActions.GetStartupArguments().GetFilePath(), true, true, default(Nullable<Point>));
                return;
            }
            // With nothing to open, a fresh project is created. On first start there is no project
            // yet, so its save prompt returns true at once.
            NewProject();
        }

        /// <summary>
        /// Opens a project or imports a data file at the given point
        /// </summary>
        public void OpenFile(string FilePath, Nullable<Point> Position)
        {
            // User opens are logged and go through OpenPath with IsStartup false, so the save
            // prompt applies, and RunAfterOpen false.
            ErrorLogger.LogFileOpened(FilePath);
            OpenPath(FilePath, false, false, Position);
        }

        /// <summary>
        /// Opens a project file, or imports any other path as a new table
        /// </summary>
        private void OpenPath(string FilePath, bool IsStartup, bool RunAfterOpen, Nullable<Point> Position)
        {
            // A path is treated as a project file only when it is not a directory and its
            // lower-cased extension equals the project extension resource string. Directories and
            // every other extension go to the import branch.
            if (!FileSystemUtil.IsDirectoryPath(FilePath) && System.IO.Path.GetExtension(FilePath).ToLower() == ResourceStrings.Get(-272418322))
            {
                // At startup there is nothing to save, so the prompt is skipped. Otherwise a
                // Cancel or a failed save stops the open.
                if (!IsStartup && !AskUserToSaveProject())
                {
                    return;
                }
                // LoadProjectFile is called with AskToSave false because the prompt has already
                // run. If it fails at startup a new project is created; otherwise LoadProjectFile
                // has already put an empty project in place.
                if (!LoadProjectFile(FilePath, false))
                {
                    if (IsStartup)
                    {
                        NewProject();
                        return;
                    }
                }
                else if (RunAfterOpen && Workspace.GetProject().AutoRun)
                {
                    // After a successful load, auto-run is started when the caller asked for it
                    // and the loaded project has AutoRun set.
                    AutoRunService.Start();
                    return;
                }
            }
            else
            {
                // A startup import first creates a new project, so the imported table goes into a
                // fresh project.
                if (IsStartup)
                {
                    NewProject();
                }
                // CreateImport decides how to read the path. A null result means nothing is added,
                // with no message here.
                TransformationBase transformation = TransformationFactory.CreateImport(FilePath, Workspace.GetProject());
                if (transformation != null)
                {
                    // The import is marked as edited before it is added to the workspace as a
                    // table named after the file.
                    transformation.IsEdited = true;
                    // The non-short-circuit & gives the same result as && for bools: the run flag
                    // is true only when RunAfterOpen and IsStartup are both true. For example,
                    // OpenFile passes false and false, so the new table is not run.
                    Workspace.AddTableFromTransformation(transformation, Position, System.IO.Path.GetFileName(FilePath), false, RunAfterOpen & IsStartup, true);
                }
            }
        }

        /// <summary>
        /// Creates a new empty project
        /// </summary>
        public void NewProject()
        {
            // A Cancel or a failed save keeps the current project unchanged.
            if (!AskUserToSaveProject())
            {
                return;
            }
            ErrorLogger.LogNewProject();
            // Auto-run of the outgoing project is stopped before the workspace receives the new
            // one.
            if (AppActions.GetProject() != null && AppActions.GetProject().AutoRun)
            {
                AutoRunService.Stop();
            }

            var project = new Morph.CSContracts.Project();
            // The data types map is attached before SetProject, so the workspace never holds the
            // project without it.
            project.DataTypesMap = AppActions.GetDataTypesMap();
            Workspace.SetProject(project);
            UpdateWindowTitle();
            UpdateToolbarState();
            // The app is notified after the title and toolbar reflect the new project.
            AppActions.OnProjectChanged();
        }

        /// <summary>
        /// Prompts the user to select a project file and opens it
        /// </summary>
        public bool OpenProjectFromDialog()
        {
            // The prompt runs before the dialog, so cancelling it shows no dialog.
            if (!AskUserToSaveProject())
            {
                return false;
            }
            // The open dialog returns null when the user cancels, which makes this method return
            // false without touching the current project.
            string OpenProjectAs = FileSystemUtil.ShowOpenFileDialog(ResourceStrings.Get(-272382050), ResourceStrings.Get(-272418322), ResourceStrings.Get(-272382071), null, null);
            if (OpenProjectAs != null)
            {
                // The old project's auto-run is stopped only after a file has been chosen.
                if (AppActions.GetProject().AutoRun)
                {
                    AutoRunService.Stop();
                }

                // AskToSave false, because the prompt has already run at the top of this method.
                return LoadProjectFile(OpenProjectAs, false);
            }
            return false;
        }

        /// <summary>
        /// Saves the project, asking for a file name when needed
        /// </summary>
        public bool SaveProject(bool ShowDialog)
        {
            // The whole save, dialog included, is in a try. Any exception resets the cursor, is
            // logged and shown, and makes the method return false.
            try
            {
                string SaveProjectAs = null;
                // The stored path is reused unless a dialog is forced or the project has no path
                // yet. For example, a never-saved project has an empty FilePath, so even
                // SaveProject(false) shows the save dialog.
                if (!ShowDialog && !string.IsNullOrEmpty(Workspace.GetProject().FilePath))
                {
                    SaveProjectAs = Workspace.GetProject().FilePath;
                }
                else
                {
                    SaveProjectAs = FileSystemUtil.ShowSaveFileDialog(ResourceStrings.Get(-272382381), ResourceStrings.Get(-272418322),
                        ResourceStrings.Get(-272382071), Workspace.GetProject().FilePath, true, null);
                }
                // Null means the user cancelled the dialog. Nothing is written and IsChanged stays
                // as it was.
                if (SaveProjectAs == null)
                {
                    return false;
                }
                ErrorLogger.LogProjectSaved(Workspace.GetProject(), SaveProjectAs, ShowDialog);
                // The wait cursor covers the write. The catch block also clears it, because an
                // exception skips the reset on the next line.
                Mouse.OverrideCursor = Cursors.Wait;
                Workspace.GetProject().SaveFile(SaveProjectAs);
                Mouse.OverrideCursor = null;
                // The changed flag is cleared only after SaveFile returned without throwing.
                Workspace.GetProject().IsChanged = false;
                // The path is added to recent files only when the file registry does not exclude
                // it, and the layout state is refreshed after the list changes.
                if (!AppActions.GetFileRegistry().IsExcluded(SaveProjectAs))
                {
                    RecentFiles.Add(SaveProjectAs);
                    LayoutState.Refresh();
                }
                UpdateWindowTitle();
                // The editor is refreshed after the save, once the title shows the new file name.
                ExplorerPanel.RefreshEditor();
                return true;
            }
            catch (Exception Exception)
            {
                Mouse.OverrideCursor = null;
                ErrorLogger.LogError(Exception, null);
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.Get(-272382391) + Exception.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Asks the user for permission to save the project if it needs to
        /// </summary>
        /// <returns>True if the caller may go on</returns>
        private bool AskUserToSaveProject()
        {
            //No project created yet
            if (Workspace.GetProject() == null)
            {
                return true;
            }

            //If the project is not changed, no need to ask
            if (!Workspace.GetProject().IsChanged)
            {
                return true;
            }
            // The three-way answer maps as follows: true (Yes) saves and returns the save's
            // result; false (No) goes on without saving; null (Cancel) stops. For example, Yes
            // followed by cancelling the save dialog makes SaveProject return false, so the caller
            // stops as well.
            var result = MessageBoxUtil.YesNoCancelMessageBox(ResourceStrings.Get(-272382464), null);
            if (result == true)
            {
                return SaveProject(false);
            }
            else if (result == false)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the project file from the given path
        /// </summary>
        public bool LoadProjectFile(string FilePath, bool AskToSave)
        {
            // The try covers the prompt, reading, validation and setup. Any exception takes the
            // error path below.
            try
            {
                //If user cancels, return false and don't continue with the file
                if (AskToSave && !AskUserToSaveProject())
                {
                    return false;
                }
                // The wait cursor is set after the optional prompt, so the message box is not
                // shown with a wait cursor.
                Mouse.OverrideCursor = Cursors.Wait;

                ErrorLogger.LogProjectOpened(FilePath);
                //Read the file
                var project = new Morph.CSContracts.Project();
                // ReadFile returns messages about the loaded content. They are shown in the
                // warnings dialog only after the load has fully succeeded.
                List<string> ProjectAdditionMessages = project.ReadFile(FilePath);
                // The data types map is attached after reading and before parameters are
                // evaluated, so the evaluation runs on a project that already has it.
                project.DataTypesMap = AppActions.GetDataTypesMap();
                // Parameters are evaluated in the project's global expression context, and
                // transformation properties are validated, before the workspace sees the project.
                Morph.Engine.Parameters.Evaluate(Morph.Engine.EvaluationContext.GlobalExpressionContext(project));

                MorphUtil.ValidateTransformationProperites(project);

                // Only a project that was read, evaluated and validated without an exception
                // replaces the current one.
                Workspace.SetProject(project);
                UpdateWindowTitle();
                UpdateToolbarState();
                AppActions.OnProjectChanged();

                // The recent files entry and layout refresh follow the same exclusion rule as in
                // SaveProject.
                if (!AppActions.GetFileRegistry().IsExcluded(FilePath))
                {
                    RecentFiles.Add(FilePath);
                    LayoutState.Refresh();
                }
                // The explorer is collapsed so the newly loaded project is shown in the workspace.
                ExplorerPanel.SetExpanded(false);

                // The cursor is cleared before auto-run starts and before any warnings dialog
                // opens.
                Mouse.OverrideCursor = null;

                if (Workspace.GetProject().AutoRun)
                {
                    // Loading a project whose AutoRun flag is set always starts the auto-run
                    // service here, whatever the caller.
                    AutoRunService.Start();
                }

                if (!CollectionUtil.IsListNullOrEmpty(ProjectAdditionMessages))
                {
                    WarningsDialog.ShowMessages(ProjectAdditionMessages);
                }

                return true;
            }
            catch (Exception ExceptionForNaming)
            {
                // On failure the cursor is cleared, the error is logged, the path is removed from
                // recent files, the message is shown, and the workspace gets a fresh empty project
                // with the data types map. Whatever project was open before is replaced.
                Mouse.OverrideCursor = null;
                ErrorLogger.LogError(ExceptionForNaming, null);
                RecentFiles.Remove(FilePath);
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.Get(-272382259) + ExceptionForNaming.Message, null);
                Workspace.SetProject(new Morph.CSContracts.Project { DataTypesMap = AppActions.GetDataTypesMap() });
                UpdateWindowTitle();
                UpdateToolbarState();
                return false;
            }
        }

        /// <summary>
        /// Sets the title of the window from the file name and the product name
        /// </summary>
        public void UpdateWindowTitle()
        {
            // Stays empty when there is no project, so the title is just the product name and any
            // edition part.
            string ModelTitle = string.Empty;
            if (Workspace.GetProject() != null)
            {
                // A project with no file name uses a placeholder string, and a separator string
                // follows either one.
                ModelTitle = (string.IsNullOrEmpty(Workspace.GetProject().FileName) ? ResourceStrings.Get(-272382331) : Workspace.GetProject().FileName) + ResourceStrings.Get(-272400304);
            }

            string mode = StartupService.GetEditionName();
            // The title is built as model part + product name + edition part. The separator before
            // the edition name is added only when the edition name is not empty; for example, an
            // empty edition gives just the model part and the product name.
            this.Title = ModelTitle + WpfUtil.GetApplicationProductName() + (!string.IsNullOrEmpty(mode) ? ResourceStrings.Get(-272423727) : string.Empty) + mode;
        }

        /// <summary>
        /// Toggles autorun
        /// </summary>
        private void AutoRunClicked()
        {
            // The flag is toggled on the workspace's project, and the workspace is marked changed.
            Workspace.GetProject().AutoRun = !Workspace.GetProject().AutoRun;
            Workspace.MarkChanged();
            UpdateToolbarState();
            // The service follows the new flag value: started when now on, stopped when now off.
            if (Workspace.GetProject().AutoRun)
            {
                AutoRunService.Start();
                return;
            }
            AutoRunService.Stop();
        }

        /// <summary>
        /// Runs the project calculation
        /// </summary>
        public void SetAutoRunState(bool RunAll)
        {
            ErrorLogger.LogRun(RunAll);
            // RunAll comes straight from the command: false for RunCommand, true for
            // RunAllCommand.
            AutoRunService.Run(RunAll);
        }

        /// <summary>
        /// Opens the options dialog
        /// </summary>
        public void OpenPreferences()
        {
            OptionsDialog.Open();
        }

        /// <summary>
        /// Opens the data connectors dialog and ends editing where needed
        /// </summary>
        public void CloseAllPanels()
        {
            // The data connectors dialog opens first. EndEditing then runs if the explorer uses
            // data connectors, and runs again if it can copy transformations, so both checks can
            // lead to a call.
            DataConnectorsDialog.OpenDialog(null);
            if (ExplorerPanel.UsesDataConnectors())
            {
                ExplorerPanel.EndEditing();
            }
            if (ExplorerPanel.CanCopyTransformations())
            {
                ExplorerPanel.EndEditing();
            }
        }

        /// <summary>
        /// Goes to the help page of the project
        /// </summary>
        private void GenerateActivePageHelp()
        {
            // Nothing is logged or opened unless the validation gate passes for the current
            // project.
            if (!ValidationGate.Check(Workspace.GetProject(), Workspace))
            {
                return;
            }
            ErrorLogger.LogHelpOpened();
            try
            {
                // The help URL is built from the project and opened with Process.Start. A
                // DocumentationException shows its own message and is not logged; any other
                // exception is logged and shown after a prefix string. The specific catch must
                // come before the general one for C# to accept it.
                Process.Start(DocumentationLocator.GetHelpUrl(Workspace.GetProject()));
            }
            catch (DocumentationException e)
            {
                MessageBoxUtil.ErrorMessageBox(e.Message, null);
            }
            catch (Exception Exception)
            {
                ErrorLogger.LogError(Exception, null);
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.Get(-272382284) + Exception.Message, null);
            }
        }

        /// <summary>
        /// Validates the saved project and opens the server browser for it
        /// </summary>
        private void PublishProject()
        {
            // The project must already be saved to a file before it can be published.
            if (string.IsNullOrEmpty(Workspace.GetProject().FilePath))
            {
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.Get(-272382646), null);
                return;
            }
            // Every transformation adds its property errors to one collection. A single error
            // shows the error dialog and stops before the server browser opens.
            ErrorCollection errors = new ErrorCollection();
            foreach (TransformationBase transformation in Workspace.GetProject().Transformations)
            {
                transformation.ValidateProperties(Workspace.GetProject(), errors);
            }
            if (!errors.IsSuccess)
            {
                ErrorDialog.ShowErrors(errors.MakeArray());
                return;
            }
            // Opened only after all transformations validated without error.
            ServerBrowserDialog.ShowForProject(Workspace.GetProject());
        }

        /// <summary>
        /// Shows the application information
        /// </summary>
        private void ShowApplicationInfo()
        {
            // The event is logged before the information is shown.
            ErrorLogger.LogEvent(ResourceStrings.Get(-272382708));
            ApplicationHost.ShowInfo();
        }

        /// <summary>
        /// Opens a file from the application directory
        /// </summary>
        private void BrowseAppDirectory()
        {
            try
            {
                // Opens a file from the examples directory. Any exception is logged with a context
                // string and shown after a prefix.
                FileDialogService.OpenFileIn(AppDirectories.GetExamplesPath(), ResourceStrings.Get(-272382658), false, false, null);
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, ResourceStrings.Get(-272382509));
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.Get(-272382468) + e.Message, null);
            }
        }

        /// <summary>
        /// Shows the errors of the project
        /// </summary>
        private void CallErrorsDialog()
        {
            // Shows all project errors. The status bar's error badge counts only those that pass
            // ErrorFilter.
            ErrorDialog.ShowErrors(ModelServices.CollectErrors(Workspace.GetProject()));
        }

        /// <summary>
        /// Opens the window for finding transformations
        /// </summary>
        private void FindTransformations()
        {
            // Opens the find window without a starting column.
            FindTransformationsWindow.OpenOrShowForColumn(null);
        }

        /// <summary>
        /// Opens the query editor
        /// </summary>
        public void OpenOnlineHelp()
        {
            // Opens the query editor with no query text, unlike the recent-query handler, which
            // passes one.
            QueryEditorWindow.ShowQueryEditor(null, null);
        }

        /// <summary>
        /// Updates the status bar fields
        /// </summary>
        public void RefreshStatusBar()
        {
            // Without a project none of the fields can be filled, so the status bar is left as it
            // is.
            if (Workspace.GetProject() == null)
            {
                return;
            }

            // A project with no path shows the same placeholder used for the window title. The
            // path is trimmed to the text block's width and font, and the full path becomes a
            // tooltip only when trimming changed it.
            string FilePath = string.IsNullOrEmpty(Workspace.GetProject().FilePath) ? ResourceStrings.Get(-272382331) : Workspace.GetProject().FilePath;
            FilePathText.Text = WpfUtil.GetTrimmedPath(FilePath, FilePathText.MaxWidth, FilePathText.FontFamily, FilePathText.FontSize, FilePathText.Foreground);
            FilePathText.ToolTip = (FilePathText.Text != FilePath) ? FilePath : null;
            // In design mode the visible fields depend on the active table: with a table active,
            // its title, row, operation and dataset sizes are shown; without one, the project's
            // table and transformation counts are shown.
            if (!Workspace.IsReportMode())
            {
                //Hide report object fields
                WpfUtil.SetVisibility(false, new UIElement[] { ObjectPositionItem, ObjectPositionSeparator, ObjectSizeItem, ObjectSizeSeparator });

                //Show workspace fields
                WpfUtil.SetVisibility(Workspace.GetActiveTableControl() != null, new UIElement[] { TableTitleItem, TableTitleSeparator });
                WpfUtil.SetVisibility(Workspace.GetActiveTableControl() == null, new UIElement[] { TableCountItem, TableCountSeparator });
                WpfUtil.SetVisibility(Workspace.GetActiveTableControl() == null, new UIElement[] { TransformCountItem, TransformCountSeparator });
                // ActiveRow is -1 when no row is active, which hides the row field.
                WpfUtil.SetVisibility(Workspace.GetActiveTableControl() != null && Workspace.GetActiveTableControl().ActiveRow > -1, new UIElement[] { ActiveRowItem, ActiveRowSeparator });
                WpfUtil.SetVisibility(Workspace.GetActiveTableControl() != null, new UIElement[] { OperationSeparator, OperationItem });
                WpfUtil.SetVisibility(Workspace.GetSelectedTransformation() != null && Workspace.GetSelectedTransformation().IsFirstInputCalculated, new UIElement[] { FirstInputItem, FirstInputSeparator });
                // The second input field needs a selected transformation with two inputs whose
                // second input is calculated.
                WpfUtil.SetVisibility(Workspace.GetSelectedTransformation() != null && Workspace.GetSelectedTransformation().InputCount == 2 && Workspace.GetSelectedTransformation().IsSecondInputCalculated, new UIElement[] { SecondInputItem, SecondInputSeparator });
                WpfUtil.SetVisibility(Workspace.GetSelectedTransformation() != null && Workspace.GetSelectedTransformation().IsOutputValid, new UIElement[] { OutputStatusItem, OutputStatusSeparator });
                if (Workspace.GetActiveTableControl() != null)
                {
                    // The row text is filled only when the row field is visible, through the same
                    // ActiveRow check.
                    SetCurrentRowName();
                    TableTitleText.Text = Workspace.GetActiveTableControl().Title;
                    if (Workspace.GetSelectedTransformation() != null)
                    {
                        OperationNameText.Text = Workspace.GetSelectedTransformation().DisplayName;
                        if (Workspace.GetSelectedTransformation().IsFirstInputCalculated)
                        {
                            // Sizes come from each dataset's Width and Length, passed to
                            // UpdateDataGridSize as its Width and Height parameters.
                            UpdateDataGridSize(FirstInputText, FirstInputIcon, ResourceStrings.Get(-272382533), Workspace.GetSelectedTransformation().FirstInput.Dataset.Width, Workspace.GetSelectedTransformation().FirstInput.Dataset.Length);
                        }
                        // SecondInput is null-checked here as well as checking the calculated
                        // flag, because single-input transformations may have no second input.
                        if (Workspace.GetSelectedTransformation().SecondInput != null && Workspace.GetSelectedTransformation().IsSecondInputCalculated)
                        {
                            UpdateDataGridSize(SecondInputText, SecondInputIcon, ResourceStrings.Get(-272382891), Workspace.GetSelectedTransformation().SecondInput.Dataset.Width, Workspace.GetSelectedTransformation().SecondInput.Dataset.Length);
                        }
                        if (Workspace.GetSelectedTransformation().IsOutputValid)
                        {
                            UpdateDataGridSize(OutputStatusText, OutputStatusIcon, ResourceStrings.Get(-272382912), Workspace.GetSelectedTransformation().FirstOutput.Dataset.Width, Workspace.GetSelectedTransformation().FirstOutput.Dataset.Length);
                        }
                    }
                }
                else
                {
                    // The counts are shown as text, and each tooltip is a prefix string followed
                    // by the same number.
                    TableCountText.Text = Workspace.GetProject().Tables.Count.ToString();
                    TableCountIcon.ToolTip = ResourceStrings.Get(-272382859) + TableCountText.Text;
                    TransformCountText.Text = Workspace.GetProject().Transformations.Count.ToString();
                    TransformCountIcon.ToolTip = ResourceStrings.Get(-272382876) + TransformCountText.Text;
                }
            }
            else
            {
                // Report mode hides every design field. Title, position and size appear only when
                // a report object is selected.
                WpfUtil.SetVisibility(false, new UIElement[] { ActiveRowItem, ActiveRowSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { TableCountItem, TableCountSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { TransformCountItem, TransformCountSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { OperationItem, OperationSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { FirstInputItem, FirstInputSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { SecondInputItem, SecondInputSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { OutputStatusItem, OutputStatusSeparator });
                WpfUtil.SetVisibility(Workspace.GetSelectedReportObject() != null, new UIElement[] { ObjectPositionItem, ObjectPositionSeparator, ObjectSizeItem, ObjectSizeSeparator, TableTitleItem, TableTitleSeparator });

                //Show name, position and size of the selected report object
                if (Workspace.GetSelectedReportObject() != null)
                {
                    TableTitleText.Text = Workspace.GetSelectedReportObject().DisplayName;
                    // Position is shown as Left, a separator, then Top; size as Width, a
                    // separator, then Height, each from the selected report object.
                    ObjectPositionText.Text = Workspace.GetSelectedReportObject().Left.ToString() + ResourceStrings.Get(-272382948) + Workspace.GetSelectedReportObject().Top.ToString();
                    ObjectSizeText.Text = Workspace.GetSelectedReportObject().Width.ToString() + ResourceStrings.Get(-272382971) + Workspace.GetSelectedReportObject().Height.ToString();
                }
            }
            // The title tooltip is set only when the title is visible, and holds the full text
            // only when the text does not fit the block's maximum width.
            if (TableTitleItem.IsVisible)
            {
                if (WpfUtil.DoesTextFit(TableTitleText.Text, TableTitleText.MaxWidth, TableTitleText.FontFamily, TableTitleText.FontSize, TableTitleText.Foreground))
                {
                    TableTitleText.ToolTip = null;
                }
                else
                {
                    TableTitleText.ToolTip = TableTitleText.Text;
                }
            }
            // Passing null makes each badge count for itself: uncalculated transformations and
            // filtered errors.
            UpdateUncalculatedBadge(default(Nullable<int>));
            UpdateErrorBadge(default(Nullable<int>));
        }

        /// <summary>
        /// Shows the number of transformations that aren't calculated
        /// </summary>
        public void UpdateUncalculatedBadge(int? OutdatedTransformCount)
        {
            // Callers that already know the count can pass it and avoid a recount; null recounts
            // from the project.
            if (!OutdatedTransformCount.HasValue)
            {
                OutdatedTransformCount = MorphUtil.GetUncalculatedTransformationCount(Workspace.GetProject());
            }
            // The badge is shown only for a positive count. For example, 3 shows the badge with
            // text 3 and a tooltip built from the quantity string for 3 plus a suffix; 0 hides it
            // and leaves the old text.
            WpfUtil.SetVisibility(OutdatedTransformCount > 0, new UIElement[] { UncalculatedItem });
            if (OutdatedTransformCount > 0)
            {
                UncalculatedText.Text = OutdatedTransformCount.ToString();
                UncalculatedIcon.ToolTip = ContractsUtil.QuantityString(OutdatedTransformCount.Value, ResourceStrings.Get(-272382961)) + ResourceStrings.Get(-272382940);
            }
        }

        /// <summary>
        /// Shows the number of errors in the project
        /// </summary>
        public void UpdateErrorBadge(int? ErrorCount)
        {
            if (!ErrorCount.HasValue)
            {
                // Only errors that pass ErrorFilter are counted, so the badge can show fewer
                // errors than the errors dialog lists.
                ErrorCount = ModelServices.CollectErrors(Workspace.GetProject()).Where(ErrorFilter).Count<Error>();
            }
            // The badge is hidden for zero errors. For a positive count, the link text and the
            // icon tooltip both use quantity strings built from that count.
            WpfUtil.SetVisibility(ErrorCount > 0, new UIElement[] { ErrorItem });
            if (ErrorCount > 0)
            {
                ErrorLink.LinkText = ContractsUtil.QuantityString(ErrorCount.Value, ResourceStrings.Get(-272373190));
                ErrorIcon.ToolTip = ContractsUtil.QuantityString(ErrorCount.Value, ResourceStrings.Get(-272382766));
            }
        }

        /// <summary>
        /// Updates the column and row count fields
        /// </summary>
        private void UpdateDataGridSize(TextBlock TextBlockCells, Image ImageTransformation, string Title, int Width, int Height)
        {
            // Both numbers use the same format string from resources, with a separator between
            // width and height.
            TextBlockCells.Text = Width.ToString(ResourceStrings.Get(-272427709)) + ResourceStrings.Get(-272382782) + Height.ToString(ResourceStrings.Get(-272427709));
            if (!string.IsNullOrEmpty(Title))
            {
                // A separator is added only after a non-empty title, so an empty title leaves no
                // leading separator in the tooltip.
                Title += ResourceStrings.Get(-272428293);
            }
            // The tooltip reads: title, width quantity, a separator, height quantity, each
            // quantity built by QuantityString from its number.
            ImageTransformation.ToolTip = Title + ContractsUtil.QuantityString(Width, ResourceStrings.Get(-272425995)) + ResourceStrings.Get(-272423727) + ContractsUtil.QuantityString(Height, ResourceStrings.Get(-272382774));
        }

        /// <summary>
        /// Updates the active row field
        /// </summary>
        private void SetCurrentRowName()
        {
            // Nothing changes when there is no active table or no active row, so the field keeps
            // its last text. RefreshStatusBar hides it in that case.
            if (Workspace.GetActiveTableControl() != null && Workspace.GetActiveTableControl().ActiveRow > -1)
            {
                // ActiveRow is zero-based, so one is added before display. For example, ActiveRow
                // 0 is shown as row 1.
                string rowNumber = (Workspace.GetActiveTableControl().ActiveRow + 1).ToString(ResourceStrings.Get(-272427709));
                ActiveRowIcon.ToolTip = ResourceStrings.Get(-272382723) + rowNumber;
                ActiveRowText.Text = rowNumber;
            }
        }

        /// <summary>
        /// Called when clicked on the error icon
        /// </summary>
        private void StatusBarErrors_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the error icon and clicking the error count link open the same errors
            // dialog.
            CallErrorsDialog();
        }

        /// <summary>
        /// Called when clicked on the error count
        /// </summary>
        private void StatusBarErrors_ButtonClick(object sender, RoutedEventArgs e)
        {
            CallErrorsDialog();
        }

        /// <summary>
        /// Shows the busy indicator unless it is hidden again within half a second
        /// </summary>
        public async void ShowBusyIndicatorAsync()
        {
            // If the indicator is already visible, no second wait is started.
            if (BusyItem.IsVisible)
            {
                return;
            }
            // The flag is reset before the 500 ms wait. If HideBusyIndicator runs during the wait,
            // the flag is set and the indicator never appears. For example, work that ends after
            // 200 ms shows nothing, while work lasting 800 ms shows the indicator from 500 ms
            // until it is hidden. The continuation after await runs on the UI thread's
            // synchronization context.
            busyIndicatorHidden = false;
            await Task.Delay(500);

            if (!busyIndicatorHidden)
            {
                WpfUtil.SetVisibility(true, new UIElement[] { BusyItem });
            }
        }

        /// <summary>
        /// Hides the busy indicator
        /// </summary>
        public void HideBusyIndicator()
        {
            // The flag is set before hiding, so a ShowBusyIndicatorAsync call still waiting does
            // not show the indicator afterwards.
            busyIndicatorHidden = true;
            WpfUtil.SetVisibility(false, new UIElement[] { BusyItem });
        }

        #region Tool Bar Menus

        /// <summary>
        /// Sets up the drop-down menus of the toolbar
        /// </summary>
        private void SetMenuItems()
        {
            // The recent files menu fills the context menu of RecentMenuButton, using the
            // application settings and a resource key, and reports clicks to
            // HandleRecentFileMenuItemClick.
            ContextMenu RecentFilesContextMenu = new ContextMenu();
            RecentMenuButton.SetDropdownMenu(RecentFilesContextMenu);
            RecentFiles = new RecentFilesMenu(AppActions.GetSettings(), ResourceStrings.Get(-272421675), RecentFilesContextMenu.Items, 10);
            RecentFiles.AddClickHandler(new ErrorHandler<System.Tuple<MenuItem, string>>(HandleRecentFileMenuItemClick));

            // FileMenuButton's drop-down holds the recent queries menu, which is shared through
            // AppActions. Its clicks open the query editor with the chosen query.
            ContextMenu RecentQueriesContextMenu = new ContextMenu();
            FileMenuButton.SetDropdownMenu(RecentQueriesContextMenu);
            AppActions.GetRecentQueriesMenu().SetItems(RecentQueriesContextMenu.Items);
            AppActions.GetRecentQueriesMenu().AddClickHandler(new ErrorHandler<System.Tuple<MenuItem, string>>(HandleRecentQueryMenuItemClick));
        }

        /// <summary>
        /// Event handler when a recent file menu item is clicked
        /// </summary>
        private void HandleRecentFileMenuItemClick(object sender, ErrorEventArgs<System.Tuple<MenuItem, string>> e)
        {
            // Only a false commit stops the open. Null and true both go on to the save prompt.
            Nullable<bool> committed = ExplorerPanel.CommitEditing(true);
            if (committed != false)
            {
                if (!AskUserToSaveProject())
                {
                    return;
                }
                // The explorer's current control is cleared and the old project's auto-run stopped
                // before the new file loads.
                ExplorerPanel.SetCurrentControl((Control)null);
                if (AppActions.GetProject().AutoRun)
                {
                    AutoRunService.Stop();
                }
                // LoadProjectFile does not show the save prompt, because this path has already
                // asked.
                LoadProjectFile(e.GetValue().Item2, false);
            }
        }

        /// <summary>
        /// Event handler when a recent query menu item is clicked
        /// </summary>
        private void HandleRecentQueryMenuItemClick(object sender, ErrorEventArgs<System.Tuple<MenuItem, string>> e)
        {
            // Item2 is the stored query string, which the query editor opens with.
            QueryEditorWindow.ShowQueryEditor(e.GetValue().Item2, null);
        }

        /// <summary>
        /// Undoes the last action of the workspace
        /// </summary>
        public void InsertRow()
        {
            // Does nothing when nothing can be undone. The action on top of the stack is logged
            // before Undo, so the log names the action being reverted. Editing ends afterwards.
            if (!Workspace.GetPresenter().CanUndo())
            {
                return;
            }
            ErrorLogger.LogUndo(Workspace.GetPresenter().PeekUndo());
            Workspace.GetPresenter().Undo();
            ExplorerPanel.EndEditing();
        }

        /// <summary>
        /// Redoes the last undone action of the workspace
        /// </summary>
        public void InsertColumn()
        {
            // Same order as InsertRow, for redo: check, log the top action, Redo, then end
            // editing.
            if (!Workspace.GetPresenter().CanRedo())
            {
                return;
            }
            ErrorLogger.LogRedo(Workspace.GetPresenter().PeekRedo());
            Workspace.GetPresenter().Redo();
            ExplorerPanel.EndEditing();
        }

        /// <summary>
        /// The editor stays open when the undo action belongs to an SQL import
        /// </summary>
        private bool ShouldCollapseEditorBeforeUndo()
        {
            // CanUndo is tested first, and && short-circuits, so PeekUndo is called only on a
            // non-empty stack. The editor stays open only when the top action is a
            // TransformationObject wrapping an ImportSqlTransformation; every other action
            // collapses it.
            if (Workspace.GetPresenter().CanUndo() && (object)Workspace.GetPresenter().PeekUndo() is TransformationObject && ((TransformationObject)(object)Workspace.GetPresenter().PeekUndo()).GetTransformation() is ImportSqlTransformation)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The editor stays open when the redo action belongs to an SQL import
        /// </summary>
        private bool ShouldCollapseEditorBeforeRedo()
        {
            // Same rule as ShouldCollapseEditorBeforeUndo, applied to the top of the redo stack.
            if (Workspace.GetPresenter().CanRedo() && (object)Workspace.GetPresenter().PeekRedo() is TransformationObject && ((TransformationObject)(object)Workspace.GetPresenter().PeekRedo()).GetTransformation() is ImportSqlTransformation)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disables the window so that key strokes and clicks take no effect
        /// </summary>
        public void LockInput()
        {
            // Mouse input is blocked through IsHitTestVisible. Key input is blocked separately by
            // OnPreviewKeyDown through inputLocked, so both must be reset together, which
            // UnlockInput does.
            this.IsHitTestVisible = false;
            inputLocked = true;
        }

        /// <summary>
        /// Enables the window again
        /// </summary>
        public void UnlockInput()
        {
            this.IsHitTestVisible = true;
            inputLocked = false;
        }

        /// <summary>
        /// Preview key down event
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            bool HasControl;
            bool HasShift;
            // While locked, every key is marked handled and the base method is skipped, so no
            // element under the window receives it.
            if (inputLocked)
            {
                e.Handled = true;
                return;
            }
            // Only Tab keys get special handling; all other keys go to the base method unchanged.
            if (e.Key == Key.Tab)
            {
                HasControl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                HasShift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

                // With the workspace not expanded and the explorer collapsed, Ctrl+Shift+Tab moves
                // to the next workspace tab and Ctrl+Tab to the previous one. Plain Tab is not
                // handled and moves focus as usual.
                if (!workspaceExpanded && !ExplorerPanel.GetExpanded())
                {
                    if (HasControl && HasShift)
                    {
                        Workspace.NavigateTabForward();
                        e.Handled = true;
                    }
                    else if (HasControl)
                    {
                        Workspace.NavigateTabBack();
                        e.Handled = true;
                    }
                }
                else
                {
                    // When the workspace or the explorer is expanded, any Ctrl+Tab is swallowed,
                    // so it neither switches workspace tabs nor reaches the controls.
                    if (HasControl || (HasControl && HasShift))
                    {
                        e.Handled = true;
                    }
                }
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Sets up environment layout
        /// </summary>
        private void SetWorkspace()
        {
            // A saved minimized state is replaced by Normal, so the window never starts minimized.
            WindowState state = AppActions.GetSettings().MainWindowState;
            if (state == WindowState.Minimized)
            {
                state = WindowState.Normal;
            }
            WindowState = state;
            // Saved bounds are restored only in the Normal state. A maximized window keeps its
            // saved normal bounds for later.
            if (WindowState == WindowState.Normal)
            {
                WindowPlacement.Restore(this, AppActions.GetSettings().MainWindowLocationAndSize, false);
            }
            // The side bar width is converted from the stored value to a GridLength;
            // SaveWindowSettings does the reverse conversion.
            SideBarColumn.Width = WindowPlacement.ToGridLength(AppActions.GetSettings().SideBarWidth);
            LayoutState.Load();
        }

        /// <summary>
        /// Saves environment layout
        /// </summary>
        private void SaveWindowSettings()
        {
            // The state is always saved. Bounds are stored only in the Normal state, so closing
            // while maximized keeps the last normal bounds.
            AppActions.GetSettings().MainWindowState = WindowState;
            if (WindowState == WindowState.Normal)
            {
                WindowPlacement.Store(this, AppActions.GetSettings().MainWindowLocationAndSize);
            }
            AppActions.GetSettings().SideBarWidth = WindowPlacement.FromGridLength(SideBarColumn.Width);
            // Layout state is saved last, with the other window settings.
            LayoutState.Save();
        }

        /// <summary>
        /// Mouse down event of the logo image
        /// </summary>
        private void OpenSourceLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AppActions.OpenSourceLink();
        }

        /// <summary>
        /// Mouse down event of the second link image
        /// </summary>
        private void NewFromLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AppActions.OpenNewFromLink();
        }

        /// <summary>
        /// Mouse down event of the first link image
        /// </summary>
        private void NewProjectLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AppActions.OpenNewProjectLink();
        }

        /// <summary>
        /// Sets 'About' control texts
        /// </summary>
        private void SetAboutControl()
        {
            ProductNameText.Text = WpfUtil.GetApplicationProductName();
            CopyrightText.Text = WpfUtil.GetApplicationCopyright();
            VersionText.Text = ResourceStrings.Get(-272382751) + WpfUtil.GetApplicationVersionString();
            // The help link in the about area is always collapsed.
            HelpLink.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Attaches the shared detailed tooltip to toolbar buttons whose commands have one
        /// </summary>
        private void SetMenuToolbarTooltips()
        {
            // The matching buttons are copied into a List before the loop, so attaching tooltips
            // does not change the sequence being walked.
            foreach (Control NetControl in new List<Control>(WpfUtil.FindLogicalChildren<SpaceSelectButton>(this.MainTabs)))
            {
                RoutedCommand NetCommand = null;
                // The Command is cast directly to RoutedCommand, so a button bound to any other
                // ICommand type throws InvalidCastException here.
                NetCommand = (RoutedCommand)((SpaceSelectButton)NetControl).Command;

                // Only commands with a detailed tooltip text receive the shared tooltip.
                if (NetCommand != null && TooltipText.HasTooltip(NetCommand.Name))
                {
                    // A button inside a SplitDropdownButton gives the tooltip to that parent, so
                    // hovering anywhere on the split button shows it.
                    SplitDropdownButton NetParentButton = WpfUtil.FindParentByType<SplitDropdownButton>(NetControl);
                    if (NetParentButton == null)
                    {
                        // All buttons share one ToolTip instance. Its content is filled each time
                        // a tooltip opens, by ToolTipForResetChangesCalled.
                        NetControl.ToolTip = this.commandToolTip;
                        NetControl.ToolTipOpening += new ToolTipEventHandler(ToolTipForResetChangesCalled);
                    }
                    else
                    {
                        NetParentButton.ToolTip = this.commandToolTip;
                        NetParentButton.ToolTipOpening += new ToolTipEventHandler(ToolTipForResetChangesCalled);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the shared tooltip for the command of the button, with the undo or redo details
        /// </summary>
        private void ToolTipForResetChangesCalled(object sender, ToolTipEventArgs e)
        {
            RoutedCommand NetCommand = null;
            // The sender is either a parent SplitDropdownButton or a plain SpaceSelectButton,
            // matching where SetMenuToolbarTooltips attached the handler.
            if (sender is SplitDropdownButton)
            {
                NetCommand = (RoutedCommand)((SplitDropdownButton)sender).Command;
            }
            else if (sender is SpaceSelectButton)
            {
                NetCommand = (RoutedCommand)((SpaceSelectButton)sender).Command;
            }

            string Outputs = string.Empty;
            // Undo and Redo add the description of the action they would replay. Every other
            // command gets an empty extra text.
            if (NetCommand.Name == UndoCommand.Name)
            {
                Outputs = Workspace.GetPresenter().GetUndoDescription();
            }
            else if (NetCommand.Name == RedoCommand.Name)
            {
                Outputs = Workspace.GetPresenter().GetRedoDescription();
            }
            // The shared tooltip is rewritten just before it opens, so it shows the text for the
            // hovered button.
            commandToolTip.Content = TooltipText.GetTooltip(NetCommand.Name, Outputs);
        }
        #endregion

        /// <summary>
        /// Lets the tab area fill the window
        /// </summary>
        public void ExpandWorkspace()
        {
            // Returns early when already expanded, so repeated calls don't reset the rows or the
            // tab again.
            if (workspaceExpanded)
            {
                return;
            }

            workspaceExpanded = true;
            // The top row takes all space through its star size, while the workspace row and
            // footer row collapse to zero height.
            TopRow.Height = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star);
            WorkspaceRow.Height = new System.Windows.GridLength(0.0);
            FooterRow.Height = new System.Windows.GridLength(0.0);
            MainTabs.SelectedItem = WorkspaceTab;
            // The layout state is activated after the tab selection changes.
            LayoutState.Activate();
        }

        /// <summary>
        /// Shows the workspace and the status bar below the tab area again
        /// </summary>
        public void RestoreSideBar(bool SelectSecondaryTab)
        {
            // Returns early when not expanded, so calling this during normal layout does nothing,
            // including not selecting the secondary tab.
            if (!workspaceExpanded)
            {
                return;
            }
            workspaceExpanded = false;
            // Reverses ExpandWorkspace: the top row goes back to a fixed 100, the workspace takes
            // the remaining space through its star size, and the footer sizes to its content.
            TopRow.Height = new System.Windows.GridLength(100.0);
            WorkspaceRow.Height = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star);
            FooterRow.Height = System.Windows.GridLength.Auto;

            // The secondary tab is selected only on request, as when a new project is created or a
            // startup file is opened.
            if (SelectSecondaryTab)
            {
                MainTabs.SelectedItem = SecondaryTab;
            }
        }

        /// <summary>
        /// Checks for updates
        /// </summary>
        private void CheckForUpdates()
        {
            AppActions.CheckForUpdates();
        }

        public TransformationEditorBase GetExplorerPanel()
        {
            // Returns the explorer's property editor, not the explorer panel itself.
            return ExplorerPanel.GetPropertyEditor();
        }

        public void RefreshExplorer()
        {
            // The bool result is discarded. The call runs only for the validation that
            // IsCurrentEditorValid performs.
            ExplorerPanel.IsCurrentEditorValid();
        }

        /// <summary>
        /// Waits briefly and then refreshes the status on the UI thread
        /// </summary>
        private void DelayedStatusRefresh(object state)
        {
            // Runs on a thread pool thread. The 100 ms sleep lets the tab change settle, and
            // Dispatcher.Invoke then runs the refresh on the UI thread, which owns the elements.
            // Invoke blocks the pool thread until the refresh finishes.
            Thread.Sleep(100);
            this.Dispatcher.Invoke(new Action(RefreshStatusAction));
        }

        /// <summary>
        /// Waits briefly and then refreshes the workspace on the UI thread
        /// </summary>
        private void DelayedWorkspaceRefresh(object state)
        {
            // Same pattern as DelayedStatusRefresh, used by TabWorkspace_SelectedIndexChanged when
            // the window is in neither report mode nor expanded mode.
            Thread.Sleep(100);
            this.Dispatcher.Invoke(new Action(RefreshWorkspaceAction));
        }
    }
}
