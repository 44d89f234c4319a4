/*
 * Hosts the main WPF window: the project tabs, a side document pane, an options panel that can be
 * toggled in under the workspace, the toolbar commands and the status bar. It also drives the
 * project lifecycle of new, open, import, save and close. Every toolbar command is a static
 * RoutedCommand, and OnCanExecuteMain and onExecutedMain dispatch by comparing the command's Name
 * string, so those names must differ from one another. Most actions first ask
 * DocumentPane.ConfirmCurrentView, whose nullable result gates them, and promptSaveChanges guards
 * anything that replaces the loaded project. The fields lastTabControl, lastTab and
 * processingCommand carry state between the tab, panel, layout and keyboard handlers.
 */
using System.Linq;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    internal sealed partial class MainWindow : System.Windows.Window, IMainView
    {
        /// <summary>
        /// Stays null until window_Loaded creates the monitor through SetClipboardMonitor, and
        /// OnClosing disposes it. Code that runs before the window has loaded gets null from
        /// GetClipboardMonitor.
        /// </summary>
        private Morph.CSContracts.Util.ClipboardMonitor mainWindowClipboardMonitor;
        /// <summary>
        /// The panel currently placed in row 1 of ContentGrid, or null when no panel is shown. Only
        /// setProjectTabControl and removeProjectTabControl change it. ActivatePanel and
        /// ApplyTableOptions read it to reach the open panel.
        /// </summary>
        private System.Windows.Controls.UserControl lastTabControl;
        /// <summary>
        /// The tab that was selected after the last completed selection change.
        /// onProjectTabSelectionChanged switches back to it when the user declines to leave the
        /// current view. It is null until the first selection change finishes.
        /// </summary>
        private System.Windows.Controls.TabItem lastTab;
        /// <summary>
        /// ShowStatusAsync sets this to false when it starts its wait, and CancelStatusDelay sets
        /// it to true. It is checked after the delay, so a cancel that arrives during the wait
        /// keeps the busy indicator hidden.
        /// </summary>
        private bool statusDelayCanceled;
        /// <summary>
        /// Set by BeginModalLock and cleared by EndModalLock. While it is true, OnPreviewKeyDown
        /// swallows every key press.
        /// </summary>
        private bool disableInterations;
        /// <summary>
        /// True while the full-workspace layout is shown: ShowFullWorkspace sets it and
        /// RestoreSplitLayout clears it. IsBusy exposes it, and each of the two layout methods
        /// returns early based on its current value, so calling either one twice has no further
        /// effect.
        /// </summary>
        private bool processingCommand;

        /// <summary>
        /// The table options panel.
        /// </summary>
        private TableOptionsPanel rjy = new TableOptionsPanel();

        /// <summary>
        /// The group options panel.
        /// </summary>
        private GroupOptionsPanel rjz = new GroupOptionsPanel();

        /// <summary>
        /// The row jump panel.
        /// </summary>
        private RowJumpPanel rka = new RowJumpPanel();

        /// <summary>
        /// The shared toolbar tooltip.
        /// </summary>
        private System.Windows.Controls.ToolTip rkf = new System.Windows.Controls.ToolTip();

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow()
        {
            // Must run first, because every following step uses elements declared in the XAML,
            // such as DocumentPane, Workspace and SideColumn.
            InitializeComponent();
            Icon = AppServices.GetAppIcon();
            AppBootstrap.Initialize(false, null);
            setAboutInfo();
            // DocumentPane and Workspace each get a reference to the other here, and the window
            // registers itself as the table toolbar. Later handlers such as onProjectTabChanging
            // and UpdateStatusBar depend on this wiring.
            DocumentPane.SetModel(Workspace);
            Workspace.SetSidePanel(DocumentPane);
            Workspace.SetTableToolbar(this);
            // Adds the keyboard gestures before the window is shown. The Delete gesture is not
            // added here; updateToolbarState attaches it later to either DeleteObjectCommand or
            // ClearCellCommand.
            registerGestures();
            // Applies the saved state, bounds and side column width before the window first
            // appears.
            restoreWindowPlacement();
            bindRecentFiles();
            // AutoRunController calls UpdateStatusBar through this callback whenever it reports an
            // update.
            AutoRunController.SetUpdateCallback(UpdateStatusBar);
            // On the first run this hides the tabs, side panel and status bar behind StartupPanel
            // until splashScreen_Completed shows them.
            setInitialLayout();
        }

        /// <summary>
        /// The commands are owned by MainWindow and named from StringTable. OnCanExecuteMain and
        /// onExecutedMain identify each command only by this Name, so two commands with equal names
        /// would share one branch. ToggleAutoRunCommand gets no keyboard gesture in
        /// registerGestures.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleAutoRunCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723521), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand RunCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723539), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand StopRunCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723545), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand RunActionCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723561), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ExportCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723577), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand DataConnectorsCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723724), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand DocumentationCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723749), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ValidateCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723649), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ResetViewCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723667), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ExplorerCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723685), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand InsertRowCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723703), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand AddTableCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723845), typeof(MainWindow));

        /// <summary>
        /// No gesture is registered for this command in registerGestures. updateToolbarState adds
        /// or removes the Delete key on it, depending on whether the workspace is locked.
        /// </summary>
        public static System.Windows.Input.RoutedCommand DeleteObjectCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419669537), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand DuplicateCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723867), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand MoveCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723878), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ExportDataCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723891), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand FitColumnsCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723777), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand SandboxCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723792), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand QuickAddCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723815), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand FormatCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723831), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand SortCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723979), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand MoveDownCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723997), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ExpandCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419724022), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ApplyCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723915), typeof(MainWindow));

        /// <summary>
        /// Its toolbar tooltip is built on demand in onToolTip from the view model's undo
        /// description, so the text names the edit that would be undone.
        /// </summary>
        public static System.Windows.Input.RoutedCommand UndoCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419644943), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand RedoCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419644948), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ReplaceCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723928), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ApplyStyleCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723950), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ExitDetailModeCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419723965), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand PreviewCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419724117), typeof(MainWindow));

        /// <summary>
        /// Receives the Delete key from updateToolbarState while the workspace is locked; at that
        /// time DeleteObjectCommand loses it.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ClearCellCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419724143), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand LockCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419724038), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand UnlockCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419724052), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand OnlineHelpCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419724068), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand CopyCellCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419644975), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ShowSettingsCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419724090), typeof(MainWindow));

        /// <summary>
        /// Executing it calls Close, which goes through OnClosing, so a canceled save prompt keeps
        /// the window open.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ExitCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419724236), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ShowHelpCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419724249), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ContextHelpCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419724262), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand ReportIssueCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419724283), typeof(MainWindow));

        public static System.Windows.Input.RoutedCommand AboutCommand = new System.Windows.Input.RoutedCommand(StringTable.Lookup(1419724168), typeof(MainWindow));

        /// <summary>
        /// Gets the clipboard monitor of the window.
        /// </summary>
        /// <returns>The clipboard monitor.</returns>
        public Morph.CSContracts.Util.ClipboardMonitor GetClipboardMonitor()
        {
            // Returns null until window_Loaded has run.
            return mainWindowClipboardMonitor;
        }

        /// <summary>
        /// Sets the clipboard monitor of the window.
        /// </summary>
        /// <param name="monitor">The clipboard monitor.</param>
        private void SetClipboardMonitor(Morph.CSContracts.Util.ClipboardMonitor monitor)
        {
            // Replaces the field without disposing any earlier monitor. In this class it is called
            // only from window_Loaded.
            mainWindowClipboardMonitor = monitor;
        }

        /// <summary>
        /// Handle when closing by checking if a save is required.
        /// </summary>
        /// <param name="e">The event arugments.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // During application shutdown the tab reset, the save prompt and the cleanup are all
            // skipped, and only the base handler runs.
            if (!AppServices.IsShuttingDown())
            {
                // Tabs are reset and formatted before the save prompt, so a save started from the
                // prompt writes the project in that state.
                Workspace.ResetTabs();
                Workspace.ApplyTabFormatting();
                // promptSaveChanges returns false when the user picks Cancel or when the chosen
                // save fails. Either way the close is canceled, and the early return also skips
                // base.OnClosing.
                if (!promptSaveChanges())
                {
                    e.Cancel = true;
                    return;
                }
                // Disposal and saving the placement happen only after the prompt succeeded, so a
                // canceled close leaves the pane and clipboard monitor usable.
                DocumentPane.Dispose();
                GetClipboardMonitor().Dispose();
                saveWindowPlacement();
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Handles when the window is resized.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The size arguments.</param>
        private void onSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // The side column may grow only until the content column keeps its MinWidth, with 20
            // px spare. Example: window 1000, splitter 5, min 200 gives a side maximum of 775. A
            // small window gives 0, not a negative width.
            double width = System.Math.Max(0, e.NewSize.Width - SplitterColumn.ActualWidth - ContentColumn.MinWidth - 20);

            // MaxWidth limits how far the splitter can drag the side column.
            SideColumn.MaxWidth = width;
            // The stored Width is shrunk as well, because saveWindowPlacement persists
            // SideColumn.Width. Otherwise a value larger than the new cap could be saved and
            // restored later.
            if (SideColumn.ActualWidth > width)
            {
                SideColumn.Width = new System.Windows.GridLength(width);
            }
        }

        /// <summary>
        /// Handle when the main window is loaded, initializing UI.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Starts the start-page view's own initialization; the steps below do not wait for it
            // to finish.
            ExplorerView.InitializeAsync();
            // Created on load rather than in the constructor, so the monitor receives a window
            // that has already loaded.
            SetClipboardMonitor(new Morph.CSContracts.Util.ClipboardMonitor(this));
            // Runs after load so that the logical tree of MainTabs, which setToolTips scans for
            // buttons, is complete.
            setToolTips();
            // Either reopens the last project, according to the startup options, or creates a new
            // one. UpdateStatusBar below then reflects whichever project was loaded.
            openLastFile();
            UpdateStatusBar();
            WpfUtil.DoEvents();
            DataBootstrap.Initialize();
            // The handler is attached before any refresh, so items that arrive from Refresh reach
            // it. OnProjectCollectionChanged moves the update onto the UI thread through
            // Dispatcher.Invoke.
            AppServices.GetNewsFeed().GetItems().CollectionChanged += OnProjectCollectionChanged;
            // The news feed is refreshed only when news is enabled in the settings. The
            // subscription above happens either way.
            if (AppServices.GetSettings().EnableNews)
            {
                AppServices.GetNewsFeed().Refresh();
            }
        }

        /// <summary>
        /// Selects the report tab.
        /// </summary>
        public void ShowReportTab()
        {
            // A locked workspace means the report tab is already active, so there is nothing to
            // do.
            if (Workspace.IsLocked())
            {
                return;
            }
            // Leaves detail mode before the report tab takes over.
            Workspace.SetDetailMode(false);
            // The selection handler is detached while the tab changes so that its confirmation
            // prompt, layout switch and delayed ribbon change do not run. This method performs the
            // lock, toolbar, status and ribbon updates itself right after.
            MainTabs.SelectionChanged -= onProjectTabSelectionChanged;
            MainTabs.SelectedItem = ReportTab;
            MainTabs.SelectionChanged += onProjectTabSelectionChanged;
            // The locked state is what the toolbar, status bar and command handlers read as report
            // mode.
            Workspace.SetLocked(true);
            updateToolbarState();
            UpdateStatusBar();
            DocumentPane.Refresh();
            AppServices.ShowReportRibbon();
        }

        /// <summary>
        /// Selects the workspace tab.
        /// </summary>
        public void ShowWorkspaceTab()
        {
            // Returns at once when the workspace is not locked, because then the workspace tab is
            // already active.
            if (!Workspace.IsLocked())
            {
                return;
            }
            // The handler is detached for the same reason as in ShowReportTab, so the confirmation
            // prompt and layout logic are bypassed.
            MainTabs.SelectionChanged -= onProjectTabSelectionChanged;
            MainTabs.SelectedItem = WorkspaceTab;
            MainTabs.SelectionChanged += onProjectTabSelectionChanged;
            Workspace.SetLocked(false);
            updateToolbarState();
            UpdateStatusBar();
            DocumentPane.Refresh();
            AppServices.ShowWorkspaceRibbon();
        }

        /// <summary>
        /// Shows only the charts tab.
        /// </summary>
        public void ShowChartsTab()
        {
            // Hides every regular tab so that only the charts tab remains.
            WpfUtil.SetVisibility(false, TableTab, WorkspaceTab, SheetsTab, ScriptTab, ReportTab);
            WpfUtil.SetVisibility(true, ChartsTab);
            // The handler is detached so that moving to the charts tab does not run the confirm,
            // layout and lock logic in onProjectTabSelectionChanged.
            MainTabs.SelectionChanged -= onProjectTabSelectionChanged;
            MainTabs.SelectedItem = ChartsTab;
            MainTabs.SelectionChanged += onProjectTabSelectionChanged;
            // The headers, toggles and decorative rectangles are shown only when the object being
            // edited is a WorkspaceTableControl. The panel toggles pass that control to their
            // panels.
            WpfUtil.SetVisibility(Workspace.GetEditingObjectControl() is Morph.Controls.WorkspaceTableControl, TopRectangle, BottomRectangle, SideRectangle, ChartsHeader, TableToggle, GroupToggle, ChartToggle, ToolsHeader);
        }

        /// <summary>
        /// Shows the regular tabs again and hides the charts tab.
        /// </summary>
        public void ShowFormulaTab()
        {
            // Reverses ShowChartsTab: all regular tabs return and the charts tab is hidden.
            WpfUtil.SetVisibility(true, TableTab, WorkspaceTab, SheetsTab, ScriptTab, ReportTab);
            WpfUtil.SetVisibility(false, ChartsTab);
            MainTabs.SelectionChanged -= onProjectTabSelectionChanged;
            MainTabs.SelectedItem = WorkspaceTab;
            MainTabs.SelectionChanged += onProjectTabSelectionChanged;
            // removeProjectTabControl unchecks the toggles with their handlers detached, but only
            // if a panel was open. The three lines below then uncheck them with the handlers
            // attached. An Unchecked handler firing then calls hideProjectTabControl, which does
            // nothing because lastTabControl is already null.
            removeProjectTabControl();
            TableToggle.IsChecked = false;
            GroupToggle.IsChecked = false;
            ChartToggle.IsChecked = false;
        }

        /// <summary>
        /// Updates the messages of the open panel.
        /// </summary>
        public void ActivatePanel()
        {
            // Only a panel shown in detail mode is refreshed.
            if (!Workspace.IsInDetailMode() || lastTabControl == null)
            {
                return;
            }
            // Only panels that derive from EditablePanel have messages to update; other panels are
            // ignored.
            if (lastTabControl is EditablePanel)
            {
                (lastTabControl as EditablePanel).UpdateMessages();
            }
        }

        /// <summary>
        /// Applies the options of the open table options panel.
        /// </summary>
        public void ApplyTableOptions()
        {
            // Does nothing unless detail mode is on and the open panel is the table options panel.
            if (!Workspace.IsInDetailMode() || !(lastTabControl is TableOptionsPanel))
            {
                return;
            }
            (lastTabControl as TableOptionsPanel).ApplyOptions();
        }

        /// <summary>
        /// Shows the panel below the workspace.
        /// </summary>
        /// <param name="control">The panel.</param>
        private void setProjectTabControl(System.Windows.Controls.UserControl control)
        {
            // The outgoing panel gets PrepareForDisplay before it leaves the grid, in the same way
            // that removeProjectTabControl treats it.
            if (lastTabControl != null)
            {
                if (lastTabControl is EditablePanel)
                {
                    (lastTabControl as EditablePanel).PrepareForDisplay();
                }
                ContentGrid.Children.Remove(lastTabControl);
            }

            // From here on lastTabControl names the new panel, which hideProjectTabControl and
            // ActivatePanel read.
            lastTabControl = control;

            // The panel goes into row 1, column 0 of ContentGrid, spanning one row and one column,
            // and ContentBorder is made visible around it.
            WpfUtil.AddToGrid(lastTabControl, ContentGrid, 1, 0, 1, 1);
            WpfUtil.SetVisibility(true, ContentBorder);
            // The toggle handlers are detached so that setting IsChecked below does not run them
            // again. Otherwise they would call setProjectTabControl again or queue a removal.
            TableToggle.Checked -= onTableToggleChecked;
            TableToggle.Unchecked -= onTableToggleUnchecked;
            GroupToggle.Checked -= onGroupToggleChecked;
            GroupToggle.Unchecked -= onGroupToggleUnchecked;
            ChartToggle.Checked -= onChartToggleChecked;
            ChartToggle.Unchecked -= onChartToggleUnchecked;
            // Exactly one toggle matches the new panel's type. For example, showing the
            // GroupOptionsPanel checks GroupToggle and unchecks TableToggle without firing
            // TableToggle's Unchecked handler, which would queue the panel's removal.
            TableToggle.IsChecked = control is TableOptionsPanel;
            GroupToggle.IsChecked = control is GroupOptionsPanel;
            ChartToggle.IsChecked = control is RowJumpPanel;
            // The handlers are reattached so that later user clicks on the toggles reach them
            // again.
            TableToggle.Checked += new System.Windows.RoutedEventHandler(onTableToggleChecked);
            TableToggle.Unchecked += new System.Windows.RoutedEventHandler(onTableToggleUnchecked);
            GroupToggle.Checked += new System.Windows.RoutedEventHandler(onGroupToggleChecked);
            GroupToggle.Unchecked += new System.Windows.RoutedEventHandler(onGroupToggleUnchecked);
            ChartToggle.Checked += new System.Windows.RoutedEventHandler(onChartToggleChecked);
            ChartToggle.Unchecked += new System.Windows.RoutedEventHandler(onChartToggleUnchecked);
        }

        /// <summary>
        /// Removes the panel shortly after, unless another panel has been toggled on meanwhile.
        /// </summary>
        private void hideProjectTabControl()
        {
            // With no panel open there is nothing to remove.
            if (lastTabControl != null)
            {
                // The removal is deferred: removeUnusedPanel waits 50 ms on a pool thread and then
                // checks the toggles on the UI thread. A toggle that is checked during that window
                // keeps its panel.
                System.Threading.ThreadPool.QueueUserWorkItem(removeUnusedPanel);
            }
        }

        /// <summary>
        /// Removes the panel below the workspace.
        /// </summary>
        private void removeProjectTabControl()
        {
            // Does nothing when no panel is shown, so it is safe to call repeatedly.
            if (lastTabControl != null)
            {
                if (lastTabControl is EditablePanel)
                {
                    (lastTabControl as EditablePanel).PrepareForDisplay();
                }
                ContentGrid.Children.Remove(lastTabControl);
                WpfUtil.SetVisibility(false, ContentBorder);
                // Clearing the field ends detail-panel handling in ActivatePanel and
                // ApplyTableOptions.
                lastTabControl = null;
                // The toggles are unchecked with their handlers detached, so the Unchecked
                // handlers do not queue another removal through hideProjectTabControl.
                TableToggle.Checked -= onTableToggleChecked;
                TableToggle.Unchecked -= onTableToggleUnchecked;
                GroupToggle.Checked -= onGroupToggleChecked;
                GroupToggle.Unchecked -= onGroupToggleUnchecked;
                ChartToggle.Checked -= onChartToggleChecked;
                ChartToggle.Unchecked -= onChartToggleUnchecked;
                TableToggle.IsChecked = false;
                GroupToggle.IsChecked = false;
                ChartToggle.IsChecked = false;
                TableToggle.Checked += new System.Windows.RoutedEventHandler(onTableToggleChecked);
                TableToggle.Unchecked += new System.Windows.RoutedEventHandler(onTableToggleUnchecked);
                GroupToggle.Checked += new System.Windows.RoutedEventHandler(onGroupToggleChecked);
                GroupToggle.Unchecked += new System.Windows.RoutedEventHandler(onGroupToggleUnchecked);
                ChartToggle.Checked += new System.Windows.RoutedEventHandler(onChartToggleChecked);
                ChartToggle.Unchecked += new System.Windows.RoutedEventHandler(onChartToggleUnchecked);
            }
        }

        /// <summary>
        /// Closes the panel below the workspace.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The routed event arguments.</param>
        private void closeProjectTabControl(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unlike a toggle being unchecked, the close button removes the panel at once, with no
            // delay.
            removeProjectTabControl();
        }

        /// <summary>
        /// Shows the table options panel.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void onTableToggleChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The panel field is created once with the window and reused. It receives the edited
            // object cast to WorkspaceTableControl, which is null when another kind of object is
            // being edited.
            rjy.SetTable(Workspace.GetEditingObjectControl() as Morph.Controls.WorkspaceTableControl);
            setProjectTabControl(rjy);
        }

        /// <summary>
        /// Hides the table options panel.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void onTableToggleUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Removal waits briefly so that a toggle checked during that time can keep its panel.
            hideProjectTabControl();
        }

        /// <summary>
        /// Shows the group options panel.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void onGroupToggleChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same pattern as the table toggle: the reused group panel gets the edited table, then
            // replaces whatever panel is open.
            rjz.SetTable(Workspace.GetEditingObjectControl() as Morph.Controls.WorkspaceTableControl);
            setProjectTabControl(rjz);
        }

        /// <summary>
        /// Hides the group options panel.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void onGroupToggleUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            hideProjectTabControl();
        }

        /// <summary>
        /// Shows the row jump panel.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void onChartToggleChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The reused row jump panel gets the edited table and is then shown under the
            // workspace.
            rka.SetTable(Workspace.GetEditingObjectControl() as Morph.Controls.WorkspaceTableControl);
            setProjectTabControl(rka);
        }

        /// <summary>
        /// Hides the row jump panel.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void onChartToggleUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            hideProjectTabControl();
        }

        /// <summary>
        /// Opens a file dropped at a location.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The drop arguments.</param>
        private void onFileDropped(object sender, PointerEventArgs e)
        {
            // The drop location is passed on, so a file that is imported as an action is placed
            // where it was dropped. A project file ignores the location.
            OpenFileAt(e.GetFilePath(), e.Location);
        }

        /// <summary>
        /// Runs whenever the active workspace item changes. It refreshes the status bar, the
        /// toolbar state and the cell info from the active cell and that cell's column format.
        /// </summary>
        private void wm_ActiveItemChanged(object sender, System.EventArgs e)
        {
            UpdateStatusBar();
            updateToolbarState();
            AppServices.UpdateCellInfo(Workspace.GetActiveCell(), Workspace.GetActiveColumnFormat());
        }

        /// <summary>
        /// Handles the selection of an object in the side panel.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The cancel event arguments.</param>
        private void onProjectTabChanging(object sender, Morph.CSContracts.CancelObjectEventArgs e)
        {
            // Compared with the nullable result below; the comparison is true only when
            // ConfirmCurrentView returned true.
            bool confirmed = true;
            ActivityLog.LogSelection(e.Object);
            System.Tuple<Morph.Controls.WorkspaceTableControl, int, int> xyLocation;
            Morph.CSContracts.Charting.Series series;
            Morph.CSContracts.Charting.Category category;
            // Because && binds tighter than ||, auto-save applies in two cases. One is when the
            // object is a SheetObject that is already the selected tab. The other is when there is
            // no object and the pane is showing its start view.
            bool autoSave = e.Object is SheetObject && (object)Workspace.GetSelectedTabItem() == e.Object || e.Object == null && DocumentPane.IsStartView();
            bool? doesWantToDiscardDataTable = DocumentPane.ConfirmCurrentView(autoSave);

            // The side panel's own change is canceled whenever ConfirmCurrentView returns a value,
            // whether true or false. Only a null result lets the side panel go ahead by itself.
            // With true, the branches below make the selection themselves.
            e.Cancel = doesWantToDiscardDataTable.HasValue;

            if (doesWantToDiscardDataTable == confirmed)
            {
                // The object's runtime type decides the branch. Each matching branch returns after
                // making its selection, and a null object clears the selection.
                if (e.Object is Morph.CSContracts.Transformations.ActionBase)
                {
                    // An action is selected as such, and SetActionSelected(true) records that an
                    // action, not a table, holds the selection.
                    Workspace.SelectAction(e.Object as Morph.CSContracts.Transformations.ActionBase);
                    Workspace.SetActionSelected(true);
                    return;
                }
                else if (e.Object is Morph.Controls.WorkspaceTableControl)
                {
                    Workspace.SelectObjectControl(e.Object as Morph.Controls.WorkspaceTableControl);
                    Workspace.SetActionSelected(false);
                    return;
                }
                else if (e.Object is ChartWindow)
                {
                    Workspace.SelectObjectControl(e.Object as ChartWindow);
                    return;
                }
                else if (e.Object is SheetObject)
                {
                    Workspace.SelectTabItem(e.Object as SheetObject);
                    return;
                }
                else if (e.Object is ModelObjectItem)
                {
                    // A model object item is shown by zooming the workspace to it instead of
                    // selecting it.
                    Workspace.ApplyZoom(e.Object as ModelObjectItem);
                    return;
                }
                else if (e.Object is System.Tuple<Morph.Controls.WorkspaceTableControl, int, int>)
                {
                    // A tuple carries a table control together with two integers. The table is
                    // selected, and Item2 and Item3 are passed in that order to
                    // ActivateColumnAndRow.
                    xyLocation = e.Object as System.Tuple<Morph.Controls.WorkspaceTableControl, int, int>;
                    Workspace.SelectObjectControl(xyLocation.Item1);
                    xyLocation.Item1.ActivateColumnAndRow(xyLocation.Item2, xyLocation.Item3);
                    return;
                }
                else if (e.Object is Morph.CSContracts.Chart)
                {
                    Morph.CSContracts.Chart chart = e.Object as Morph.CSContracts.Chart;
                    // A chart object is resolved to its control in the active panel. The chart's
                    // sub-selection is then cleared with null.
                    Workspace.SelectObjectControl(Workspace.GetActivePanel().FindControlByChart(chart));
                    Workspace.GetActiveChartControl().SetSelectedObject(null);
                    return;
                }
                else if (e.Object is Morph.CSContracts.Charting.Series)
                {
                    series = e.Object as Morph.CSContracts.Charting.Series;
                    // For a series, the control of the series' chart is selected first, and the
                    // series is then handed to the chart control as its selected object.
                    Workspace.SelectObjectControl(Workspace.GetActivePanel().FindControlByChart(series.Chart));
                    Workspace.GetActiveChartControl().SetSelectedObject(series);
                    return;
                }
                else if (e.Object is Morph.CSContracts.Charting.Category)
                {
                    category = e.Object as Morph.CSContracts.Charting.Category;
                    // A category is handled like a series: select its chart's control, then select
                    // the category inside it.
                    Workspace.SelectObjectControl(Workspace.GetActivePanel().FindControlByChart(category.Chart));
                    Workspace.GetActiveChartControl().SetSelectedObject(category);
                    return;
                }
                else if (e.Object == null)
                {
                    // Clears the workspace selection when the side panel selects nothing.
                    Workspace.SelectObjectControl(null);
                }
            }
        }

        /// <summary>
        /// Cancels when the user rejects leaving the current view.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The cancel event arguments.</param>
        private void showingProjectTab_onNewTestDataTable(object sender, Morph.CSContracts.CancelObjectEventArgs e)
        {
            // Only an explicit false cancels. A null or true result lets the new test data table
            // be shown.
            bool? isOk = DocumentPane.ConfirmCurrentView(false);
            e.Cancel = isOk == false;
        }

        /// <summary>
        /// Confirms opening a sheet that holds data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The cancel event arguments.</param>
        private void showingProjectTab_onProjectFileOpen(object sender, Morph.CSContracts.CancelObjectEventArgs e)
        {
            // The event object is cast directly, so this handler expects a SheetObject.
            SheetObject sheet = (SheetObject)e.Object;

            // The user is asked to confirm leaving the current view only when the sheet differs
            // from the tab already selected.
            if ((object)sheet != (object)Workspace.GetSelectedTabItem())
            {
                bool? isOk = DocumentPane.ConfirmCurrentView(false);
                e.Cancel = isOk == false;
            }

            // The data warning appears only when the event is still allowed and the sheet's
            // project holds model objects. Declining it cancels the open.
            if (!e.Cancel && sheet.GetProject().HasModelObjects)
            {
                e.Cancel = !MessageService.Confirm("You're opening a project file that has data. Are you sure you want to do that?", this);
            }
        }

        /// <summary>
        /// Updates the status bar when an object was cleared.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The object event arguments.</param>
        private void onObjectCleared(object sender, Morph.CSContracts.ObjectEventArgs e)
        {
            // Refreshes counts and selection details after an object was cleared.
            UpdateStatusBar();
        }

        /// <summary>
        /// Shows the splitter gripper only when the side panel can be edited.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void splitter_Loaded(object sender, System.EventArgs e)
        {
            // Looks up the gripper by its template part name; the result is null when the
            // splitter's template has no such part.
            System.Windows.Shapes.Rectangle gripper = Splitter.Template.FindName("rectTopBottomGripper", Splitter) as System.Windows.Shapes.Rectangle;

            if (gripper != null)
            {
                // The gripper is visible only when the document pane reports that it can be
                // edited.
                WpfUtil.SetVisibility(DocumentPane.CanEdit(), gripper);
            }
        }

        /// <summary>
        /// Updates the status bar after the side panel was resized.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void splitter_DragCompleted(object sender, System.EventArgs e)
        {
            // Refreshes the status bar once the user finishes dragging the splitter.
            UpdateStatusBar();
        }

        /// <summary>
        /// Turning the side bar horizontal.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void onSideBarHorizontalTurnedTrue(object sender, System.EventArgs e)
        {
            // DocumentPane must leave SideGrid before it is added to SidePanel, because a WPF
            // element can have only one logical parent.
            SideGrid.Children.Remove(DocumentPane);
            SidePanel.Children.Remove(SideGrid);
            SidePanel.Children.Add(DocumentPane);
            // The horizontal side bar always switches to the report ribbon.
            AppServices.ShowReportRibbon();
        }

        /// <summary>
        /// Turning the side bar vertical.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void side_OnHorizontalTurnedFalse(object sender, System.EventArgs e)
        {
            // Moves the pane back: it leaves SidePanel first, then is placed in cell 0,0 of
            // SideGrid, which is itself added back to SidePanel.
            SidePanel.Children.Remove(DocumentPane);
            SidePanel.Children.Add(SideGrid);
            WpfUtil.AddToGrid(DocumentPane, SideGrid, 0, 0, 1, 1);
            // The workspace ribbon is restored unless the table tab or the report tab is selected.
            if (!HelperUtil.IsOneOf(MainTabs.SelectedItem, TableTab, ReportTab))
            {
                AppServices.ShowWorkspaceRibbon();
            }
        }

        /// <summary>
        /// Action when the tabs selection changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void onProjectTabSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Leaving the current view needs confirmation only when the new tab is the table tab
            // or the report tab.
            if (HelperUtil.IsOneOf(MainTabs.SelectedItem, TableTab, ReportTab))
            {
                // The auto-save argument is true only when moving to the table tab.
                bool goingToStartPage = MainTabs.SelectedItem == TableTab;
                bool? isOk = DocumentPane.ConfirmCurrentView(goingToStartPage);

                // On an explicit false the previous tab is selected again. That raises this
                // handler once more, and the return stops lastTab from being updated to the
                // rejected tab.
                if (isOk == false)
                {
                    MainTabs.SelectedItem = lastTab;
                    return;
                }
            }

            // The table tab uses the full-workspace layout; every other tab restores the split
            // layout without moving focus. Each call is a no-op when the layout is already in that
            // state.
            if (MainTabs.SelectedItem == TableTab)
            {
                ShowFullWorkspace();
            }
            else
            {
                RestoreSplitLayout(false);
            }

            // Holds the lock state from before this change, so the check below can tell whether it
            // flipped.
            bool isWorkspace = Workspace.IsLocked();

            // The workspace is locked exactly when the report tab is selected.
            Workspace.SetLocked(MainTabs.SelectedItem == ReportTab);
            updateToolbarState();
            // The status bar and pane are refreshed only when the lock state really changed and a
            // project is loaded.
            if (Workspace.IsLocked() != isWorkspace && Workspace.GetProject() != null)
            {
                UpdateStatusBar();
                DocumentPane.Refresh();
            }
            // The ribbon switch is delayed by 100 ms on a pool thread and then marshaled back with
            // Dispatcher.Invoke. The report ribbon is used when the workspace is locked or the
            // full-workspace layout is active; otherwise the workspace ribbon is used.
            if (Workspace.IsLocked() || IsBusy())
            {
                System.Threading.ThreadPool.QueueUserWorkItem((object state) =>
                {
                    System.Threading.Thread.Sleep(100);
                    Dispatcher.Invoke(new System.Action(() => AppServices.ShowReportRibbon()));
                });
            }
            else
            {
                System.Threading.ThreadPool.QueueUserWorkItem((object state) =>
                {
                    System.Threading.Thread.Sleep(100);
                    Dispatcher.Invoke(new System.Action(() => AppServices.ShowWorkspaceRibbon()));
                });
            }

            // Recorded last, so that only a selection that passed confirmation becomes the tab to
            // return to.
            lastTab = (System.Windows.Controls.TabItem)MainTabs.SelectedItem;
        }

        /// <summary>
        /// Selects the workspace tab and opens the explorer menu.
        /// </summary>
        private void showExplorer()
        {
            // Detail mode is left first so that the workspace tab and the formula editor's context
            // menu are reachable.
            Workspace.SetDetailMode(false);
            MainTabs.SelectedItem = WorkspaceTab;
            FormulaEditor.OpenContextMenu();
        }

        /// <summary>
        /// Registers the keyboard shortcuts of the commands.
        /// </summary>
        private void registerGestures()
        {
            // Shortcuts: Ctrl+T explorer, Ctrl+B sandbox, F5 run, Ctrl+F5 stop run, F6 export, F7
            // data connectors, Ctrl+Z and Ctrl+Y undo and redo, Ctrl+C copy cell, Ctrl+D insert
            // row, Ctrl+M move, Ctrl+Q quick add, F8 settings, and F1 or Shift+F1 for help or
            // context help.
            ExplorerCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.T, System.Windows.Input.ModifierKeys.Control));
            SandboxCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.B, System.Windows.Input.ModifierKeys.Control));
            RunCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F5));
            StopRunCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F5, System.Windows.Input.ModifierKeys.Control));
            ExportCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F6));
            DataConnectorsCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F7));
            UndoCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Z, System.Windows.Input.ModifierKeys.Control));
            RedoCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Y, System.Windows.Input.ModifierKeys.Control));
            CopyCellCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.C, System.Windows.Input.ModifierKeys.Control));
            InsertRowCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.D, System.Windows.Input.ModifierKeys.Control));
            MoveCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.M, System.Windows.Input.ModifierKeys.Control));
            QuickAddCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Q, System.Windows.Input.ModifierKeys.Control));
            ShowSettingsCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F8));
            ContextHelpCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F1, System.Windows.Input.ModifierKeys.Shift));
            ShowHelpCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F1));
        }

        /// <summary>
        /// Determines whether commands can execute.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The can execute arguments.</param>
        private void OnCanExecuteMain(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Before the window is initialized, CanExecute keeps its default of false, so every
            // command stays disabled.
            if (!IsInitialized)
            {
                return;
            }

            // Read once per query, but only the delete-object branch uses it.
            bool isExpanded = DocumentPane.IsExpanded();
            // Commands are told apart by Name, matching the dispatch in onExecutedMain.
            string cName = (e.Command as System.Windows.Input.RoutedCommand).Name;
            // This looked-up name is the one onExecutedMain handles with SaveProject(false). It is
            // enabled only while a project is loaded and has unsaved changes.
            if (cName == StringTable.Lookup(1419724390))
            {
                e.CanExecute = Workspace.GetProject() != null && Workspace.GetProject().IsChanged;
            }
            else if (cName == RunCommand.Name)
            {
                // Run is disabled exactly when UniqueNameGenerator.IsEmpty reports the current
                // project as empty.
                e.CanExecute = !UniqueNameGenerator.IsEmpty(Workspace.GetProject());
            }
            else if (HelperUtil.IsOneOf(cName, StopRunCommand.Name, DocumentationCommand.Name, ValidateCommand.Name))
            {
                // Stop run, documentation and validate all need a loaded project with at least one
                // model object.
                e.CanExecute = Workspace.GetProject() != null && !CollectionUtil.IsListNullOrEmpty(Workspace.GetProject().ModelObjects);
            }
            else if (cName == RunActionCommand.Name)
            {
                e.CanExecute = Workspace.CanRunAction();
            }
            else if (cName == UndoCommand.Name)
            {
                e.CanExecute = Workspace.CanUndo();
            }
            else if (cName == RedoCommand.Name)
            {
                e.CanExecute = Workspace.CanRedo();
            }
            else if (cName == CopyCellCommand.Name)
            {
                e.CanExecute = Workspace.CanCopyCell();
            }
            else if (cName == DeleteObjectCommand.Name)
            {
                // Also disabled while the document pane is expanded.
                e.CanExecute = Workspace.CanInsertObject() && !isExpanded;
            }
            else if (cName == DuplicateCommand.Name)
            {
                e.CanExecute = Workspace.CanEditTitle();
            }
            else if (cName == MoveCommand.Name)
            {
                e.CanExecute = Workspace.CanMoveToTab();
            }
            else if (cName == SandboxCommand.Name)
            {
                // Enabled only when there is an active action whose output is valid.
                e.CanExecute = Workspace.GetActiveAction() != null && Workspace.GetActiveAction().IsOutputValid;
            }
            else if (cName == ExportDataCommand.Name)
            {
                e.CanExecute = Workspace.CanPasteActions();
            }
            else if (cName == FitColumnsCommand.Name)
            {
                e.CanExecute = Workspace.CanFitColumns();
            }
            else if (cName == QuickAddCommand.Name)
            {
                e.CanExecute = Workspace.CanPasteObject();
            }
            else if (cName == FormatCommand.Name)
            {
                e.CanExecute = Workspace.CanDeleteActions();
            }
            else if (cName == SortCommand.Name)
            {
                e.CanExecute = Workspace.CanMoveActionsUp();
            }
            else if (cName == MoveDownCommand.Name)
            {
                e.CanExecute = Workspace.CanMoveActionsDown();
            }
            else if (cName == ExpandCommand.Name)
            {
                e.CanExecute = Workspace.CanDuplicateAction();
            }
            else if (cName == ApplyCommand.Name)
            {
                e.CanExecute = Workspace.CanFoldTable();
            }
            else if (cName == ReplaceCommand.Name)
            {
                e.CanExecute = Workspace.CanUndoPanel();
            }
            else if (cName == ApplyStyleCommand.Name)
            {
                e.CanExecute = Workspace.CanRedoPanel();
            }
            else if (cName == ClearCellCommand.Name)
            {
                e.CanExecute = Workspace.HasSelectedReportObject();
            }
            else if (cName == ExitDetailModeCommand.Name)
            {
                e.CanExecute = Workspace.IsInDetailMode();
            }
            else
            {
                // Any command not listed above, including the lookup-named ones other than the one
                // checked first, is always enabled.
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Handles the main commands.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The executed arguments.</param>
        private void onExecutedMain(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The command's Name selects the branch, just as in OnCanExecuteMain.
            string cName = (e.Command as System.Windows.Input.RoutedCommand).Name;
            // For the two names handled below as Save and Save As, an open value view must agree
            // to be left first. The project's AutoRun flag is passed to that check.
            if (HelperUtil.IsOneOf(cName, StringTable.Lookup(1419724390), StringTable.Lookup(1419724403)) && DocumentPane.IsValueView() && !DocumentPane.GetValueView().ConfirmLeave(false, false, Workspace.GetProject().AutoRun))
            {
                return;
            }
            // Run, stop run, and a toggle that would turn auto-run on all need the value view to
            // agree to leave. They also need the start view to be ready whenever it has a next
            // step.
            if (HelperUtil.IsOneOf(cName, RunCommand.Name, StopRunCommand.Name) || (cName == ToggleAutoRunCommand.Name && !Workspace.GetProject().AutoRun))
            {
                if (DocumentPane.IsValueView() && !DocumentPane.GetValueView().ConfirmLeave(true, false, Workspace.GetProject().AutoRun))
                {
                    return;
                }
                if (DocumentPane.StartViewHasNext() && !DocumentPane.IsCurrentViewReady())
                {
                    return;
                }
            }
            // Undo, redo and the other commands listed here skip the general leave-view
            // confirmation. Every other command must not get an explicit false from
            // ConfirmCurrentView.
            if (!HelperUtil.IsOneOf(cName, UndoCommand.Name, RedoCommand.Name, DeleteObjectCommand.Name, FormatCommand.Name, ShowHelpCommand.Name, ReplaceCommand.Name, ApplyStyleCommand.Name, FitColumnsCommand.Name, ToggleAutoRunCommand.Name))
            {
                // The flag is true for the documentation, data connectors, export and validate
                // commands and is passed as ConfirmCurrentView's auto-save argument.
                bool flag = HelperUtil.IsOneOf(cName, DocumentationCommand.Name, DataConnectorsCommand.Name, ExportCommand.Name, ValidateCommand.Name);
                bool? doesWantToDiscardDataTable = DocumentPane.ConfirmCurrentView(flag);

                if (doesWantToDiscardDataTable == false)
                {
                    return;
                }
            }
            // The pane is collapsed before any command runs.
            DocumentPane.SetExpanded(false);
            // These lookup-named commands map to new project, which also restores the split layout
            // and focuses the workspace tab, and to open project and save.
            if (cName == StringTable.Lookup(1419724414))
            {
                NewProject();
                RestoreSplitLayout(true);
            }
            else if (cName == StringTable.Lookup(1419658039))
            {
                OpenProject();
            }
            else if (cName == StringTable.Lookup(1419724390))
            {
                SaveProject(false);
            }
            else if (cName == StringTable.Lookup(1419724403))
            {
                SaveProject(true);
            }
            else if (cName == ToggleAutoRunCommand.Name)
            {
                toggleAutoRun();
            }
            else if (cName == RunCommand.Name)
            {
                SetRunMode(false);
            }
            else if (cName == StopRunCommand.Name)
            {
                SetRunMode(true);
            }
            else if (cName == RunActionCommand.Name)
            {
                Workspace.RunActiveAction();
            }
            else if (cName == ExportCommand.Name)
            {
                ExportLibrary();
            }
            else if (cName == DataConnectorsCommand.Name)
            {
                ImportParameters();
            }
            else if (cName == DocumentationCommand.Name)
            {
                exportDocumentation();
            }
            else if (cName == ValidateCommand.Name)
            {
                publishProject();
            }
            else if (cName == ResetViewCommand.Name)
            {
                Workspace.UpdateThumbnail();
            }
            else if (cName == DeleteObjectCommand.Name)
            {
                Workspace.EditSelectedObject();
            }
            else if (cName == InsertRowCommand.Name)
            {
                Workspace.DeriveTable();
            }
            else if (cName == AddTableCommand.Name)
            {
                Workspace.AddChart();
            }
            else if (cName == DuplicateCommand.Name)
            {
                Workspace.StartTitleEdit();
            }
            else if (cName == MoveCommand.Name)
            {
                Workspace.MoveToTab();
            }
            else if (cName == ExportDataCommand.Name)
            {
                showFindActions();
            }
            else if (cName == FitColumnsCommand.Name)
            {
                // Uses the active table control directly; CanFitColumns in OnCanExecuteMain is
                // what enables this command.
                Workspace.GetActiveTableControl().FitColumns();
            }
            else if (cName == SandboxCommand.Name)
            {
                Workspace.AddSandboxTableAt(null);
            }
            else if (cName == ExplorerCommand.Name)
            {
                showExplorer();
            }
            else if (cName == QuickAddCommand.Name)
            {
                Workspace.ResetActiveAction();
            }
            else if (cName == FormatCommand.Name)
            {
                Workspace.DeleteActions();
            }
            else if (cName == SortCommand.Name)
            {
                Workspace.MoveActionsUp();
            }
            else if (cName == MoveDownCommand.Name)
            {
                Workspace.MoveActionsDown();
            }
            else if (cName == ExpandCommand.Name)
            {
                Workspace.DuplicateActionToNewTable();
            }
            else if (cName == ApplyCommand.Name)
            {
                Workspace.FoldTable();
            }
            else if (cName == UndoCommand.Name)
            {
                UndoEdit();
            }
            else if (cName == RedoCommand.Name)
            {
                RedoEdit();
            }
            else if (cName == ReplaceCommand.Name)
            {
                Workspace.UndoPanel();
            }
            else if (cName == ApplyStyleCommand.Name)
            {
                Workspace.RedoPanel();
            }
            else if (cName == PreviewCommand.Name)
            {
                DocumentPane.ShowSummaryView();
            }
            else if (cName == ClearCellCommand.Name)
            {
                Workspace.DeleteSelectedReportObject();
            }
            else if (cName == LockCommand.Name)
            {
                Workspace.TogglePageBorders();
            }
            else if (cName == UnlockCommand.Name)
            {
                Workspace.ApplyPageSetup();
            }
            else if (cName == OnlineHelpCommand.Name)
            {
                HelpCommands.ShowTopics();
            }
            else if (cName == CopyCellCommand.Name)
            {
                Workspace.GetActiveTableControl().CopyCell();
            }
            else if (cName == ShowSettingsCommand.Name)
            {
                ShowSettings();
            }
            else if (cName == ExitCommand.Name)
            {
                // Close runs OnClosing, which can still cancel through the save prompt.
                Close();
            }
            else if (cName == ShowHelpCommand.Name)
            {
                AppServices.ShowHelp();
            }
            else if (cName == ContextHelpCommand.Name)
            {
                AppServices.ShowContextHelp();
            }
            else if (cName == ReportIssueCommand.Name)
            {
                openApplicationSettings();
            }
            else if (cName == AboutCommand.Name)
            {
                showAbout();
            }
            else if (cName == ExitDetailModeCommand.Name)
            {
                Workspace.SetDetailMode(false);
            }
            // Asks WPF to query every CanExecute again, because the command may have changed
            // project state. The status bar is refreshed too, but the early returns above skip
            // both steps.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            UpdateStatusBar();
        }

        /// <summary>
        /// Updates the auto run image, the report header and the Delete shortcut.
        /// </summary>
        private void updateToolbarState()
        {
            // The workspace header image reflects the project's AutoRun flag whenever a project is
            // loaded.
            if (Workspace.GetProject() != null)
            {
                WorkspaceHeader.Image = Workspace.GetProject().AutoRun ? AppServices.GetImage("RunAuto16x16.png") : AppServices.GetImage("RunHand16x16.png");
            }
            if (Workspace.IsLocked())
            {
                // While locked, the report header offers to delete a report when the selected
                // report object is a ReportModelObject. Otherwise it offers to close the test data
                // table.
                bool isReport = Workspace.GetSelectedReportObject() is Morph.CSContracts.Reporting.ReportModelObject;
                ReportHeader.LabelText = isReport ? "DeleteReport" : "CloseTestDataTable";
                ReportHeader.Image = isReport ? AppServices.GetImage("DeleteReport16x16.png") : AppServices.GetImage("TestData.png");
                // The Delete key moves from DeleteObjectCommand to ClearCellCommand. The count
                // checks keep at most one gesture on each command. Example: the first locked call
                // removes Delete from DeleteObject and adds it to ClearCell; a second locked call
                // finds counts 0 and 1 and changes nothing.
                if (DeleteObjectCommand.InputGestures.Count == 1)
                {
                    DeleteObjectCommand.InputGestures.RemoveAt(0);
                }
                if (ClearCellCommand.InputGestures.Count == 0)
                {
                    ClearCellCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Delete));
                }
            }
            else
            {
                // In the unlocked state the Delete key moves back to DeleteObjectCommand, with the
                // same count guards against adding it twice.
                if (ClearCellCommand.InputGestures.Count == 1)
                {
                    ClearCellCommand.InputGestures.RemoveAt(0);
                }
                if (DeleteObjectCommand.InputGestures.Count == 0)
                {
                    DeleteObjectCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Delete));
                }
            }
        }

        /// <summary>
        /// Opens a file, placing an imported action at a location.
        /// </summary>
        /// <param name="filePath">The file path to open.</param>
        /// <param name="point">The location for an imported action.</param>
        public void OpenFileAt(string filePath, System.Nullable<System.Windows.Point> point)
        {
            // Opening from a drop or an explicit call passes informUserOnError and isStartupInit
            // as false, so a project file first goes through the save prompt.
            ActivityLog.LogFileOpened(filePath);
            OpenFile(filePath, false, false, point, null);
        }

        /// <summary>
        /// Opens the last file at startup, or creates a new project.
        /// </summary>
        private void openLastFile()
        {
            // Reopens only when the option is on and a last path is stored.
            if (AppServices.GetStartupOptions().ReopenLastFile() && !string.IsNullOrEmpty(AppServices.GetStartupOptions().GetLastFilePath()))
            {
                // Has no effect unless the full-workspace layout is active; if it is, the split
                // layout is restored and the workspace tab is focused before loading.
                RestoreSplitLayout(true);
                // informUserOnError is true, so a failed load falls back to a new project.
                // restoreInputState runs only after a successful load.
                OpenFile(AppServices.GetStartupOptions().GetLastFilePath(), true, true, null, restoreInputState);
                return;
            }

            // At startup with no project loaded, promptSaveChanges returns true at once, so a new
            // project is always created here.
            NewProject();
        }

        /// <summary>
        /// Opens a temp file containing the input state values.
        /// </summary>
        private void restoreInputState()
        {
            // Without an input state path there is nothing to restore.
            if (!string.IsNullOrEmpty(AppServices.GetStartupOptions().GetInputStatePath()))
            {
                try
                {
                    // The temporary file is deleted only after its parameters were applied. If
                    // reading or applying throws, the delete is skipped and the error is logged
                    // and shown.
                    Morph.CSContracts.InputState.InputState state = new Morph.CSContracts.InputState.InputState();
                    state.ReadFile(AppServices.GetStartupOptions().GetInputStatePath());
                    setParamtersForInputState(state.Parameters);
                    Morph.CSContracts.Util.FileSystemUtil.DeleteTempFileIfExists(AppServices.GetStartupOptions().GetInputStatePath(), true);
                }
                catch (System.Exception ex)
                {
                    ActivityLog.LogException(ex, null);
                    MessageService.ShowError("Issue with opening the last file again:" + ex.Message, this);
                }
            }
        }

        /// <summary>
        /// Uses an initial input state to set the parameters in the project.
        /// </summary>
        /// <param name="parameters">The parameters to set.</param>
        private void setParamtersForInputState(Morph.CSContracts.InputState.InputParameterCollection parameters)
        {
            // An empty collection does nothing; in that case the current view is not committed
            // either.
            if (parameters.Any())
            {
                Morph.CSContracts.Parameters.Parameter cParameter;
                System.Text.StringBuilder sbErrors = new System.Text.StringBuilder();
                // The clone is a snapshot. If any parameter fails, all parameters, including ones
                // already changed earlier in this loop, are restored by swapping the collection
                // back.
                Morph.CSContracts.Parameters.ParameterCollection oldParams = Workspace.GetProject().Parameters.Clone();

                System.Collections.Generic.List<ParameterChange> recordsToWrite = new System.Collections.Generic.List<ParameterChange>();
                foreach (Morph.CSContracts.InputState.InputParameter param in parameters)
                {
                    // Parameters are matched by name; a name the project lacks is reported as an
                    // error.
                    cParameter = Workspace.GetProject().Parameters.FindByName(param.Name);

                    if (cParameter == null)
                    {
                        sbErrors.AppendLine("Invalid project parameter: " + param.Name);
                    }
                    else if (cParameter.Type == Morph.CSContracts.Parameters.ParameterType.Table)
                    {
                        // Table parameters cannot be set from an input state and are reported.
                        sbErrors.AppendLine("Cannot set the table parameter: " + param.Name);
                    }
                    else if (param.Result != null)
                    {
                        string oldValue = cParameter.Value;

                        // The override is stored before the value is converted. A date that fails
                        // conversion still leaves the override set, but the error below restores
                        // the snapshot.
                        cParameter.ResultOverride = param.Result;
                        if (cParameter.Type == Morph.CSContracts.Parameters.ParameterType.Date)
                        {
                            // A date must arrive as a Number whose Item is a valid OLE Automation
                            // date. It is formatted with MM/dd/yyyy, where the "/" in a custom
                            // format is replaced by the current culture's date separator.
                            Morph.FSContracts.Cell.Number number = cParameter.ResultOverride.Value as Morph.FSContracts.Cell.Number;
                            if (number != null && ContractsUtil.IsOADate(number.Item))
                            {
                                cParameter.Value = System.DateTime.FromOADate(number.Item).ToString("MM/dd/yyyy");
                            }
                            else
                            {
                                sbErrors.AppendLine("Bad date format: " + param.Name);
                            }
                        }
                        else
                        {
                            cParameter.Value = param.Result.Content;
                        }
                        // Each change records the name, the old value and the new value for the
                        // confirmation dialog.
                        recordsToWrite.Add(new ParameterChange(cParameter.Name, oldValue, cParameter.Value));
                    }
                    else
                    {
                        // An input parameter without a Result is reported as null.
                        sbErrors.AppendLine(param.Name + " is null.");
                    }
                }

                string errors = sbErrors.ToString();
                // All collected errors are shown in one message, and the whole parameter
                // collection is reset to the snapshot.
                if (!string.IsNullOrEmpty(errors))
                {
                    MessageService.ShowError("The following parameters could not be set: \n\n" + errors, null);
                    Workspace.GetProject().Parameters = oldParams;
                }
                else if (!TableSelectDialog.ShowTableDialog(recordsToWrite))
                {
                    Workspace.GetProject().Parameters = oldParams;
                }

                // The current view is committed whether the changes were kept or rolled back.
                DocumentPane.CommitCurrentView();
            }
        }

        /// <summary>
        /// Opens a project file, or imports any other file as an action.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="informUserOnError">If true, start a new project on error.</param>
        /// <param name="isStartupInit">If true, the file is opened at startup.</param>
        /// <param name="point">The location for an imported action.</param>
        /// <param name="action">The action run after a project was loaded.</param>
        public void OpenFile(string filePath, bool informUserOnError, bool isStartupInit, System.Nullable<System.Windows.Point> point, System.Action action)
        {
            // A non-directory path whose extension matches the project extension, compared in
            // lower case, is loaded as a project. Anything else, directories included, goes to the
            // import branch.
            if (!Morph.CSContracts.Util.FileSystemUtil.IsDirectoryPath(filePath) && System.IO.Path.GetExtension(filePath).ToLower() == ".morph")
            {
                // Outside startup the user is asked to save first. Canceling or a failed save
                // aborts the open.
                if (!informUserOnError && !promptSaveChanges())
                {
                    return;
                }
                // The prompt already ran above, so LoadProjectFile does not prompt again. On
                // failure LoadProjectFile has already shown the error and loaded an empty project.
                if (!LoadProjectFile(filePath, false))
                {
                    // Only the startup path replaces the failed load with a new project.
                    if (informUserOnError)
                    {
                        NewProject();
                        return;
                    }
                }
                else
                {
                    // The callback, such as restoreInputState, runs only after a successful load.
                    if (action != null)
                    {
                        action();
                    }
                    if (isStartupInit && Workspace.GetProject().AutoRun)
                    {
                        AutoRunController.Start();
                        return;
                    }
                }
            }
            else
            {
                // At startup a new project is created first, so the imported action has a project
                // to go into.
                if (informUserOnError)
                {
                    NewProject();
                }
                // The factory may return null for a file it cannot turn into an action, and then
                // nothing is added.
                Morph.CSContracts.Transformations.ActionBase action2 = ActionFactory.CreateFromFile(filePath, Workspace.GetProject());
                if (action2 != null)
                {
                    // The action is marked edited and added at the given point with the file name
                    // as its title. The fifth argument is true only for a startup open with
                    // informUserOnError.
                    action2.IsEdited = true;
                    Workspace.AddTransformation(action2, point, System.IO.Path.GetFileName(filePath), false, isStartupInit && informUserOnError, true);
                }
            }
        }

        /// <summary>
        /// Creates a new project.
        /// </summary>
        public void NewProject()
        {
            // A canceled or failed save prompt leaves the current project in place.
            if (!promptSaveChanges())
            {
                return;
            }
            ActivityLog.LogNewProject();
            // Auto-run is stopped before the workspace switches to the new project.
            if (AppServices.GetDefault() != null && AppServices.GetDefault().AutoRun)
            {
                AutoRunController.Stop();
            }
            Morph.CSContracts.Project project = new Morph.CSContracts.Project();
            // The data types map is set before LoadProject hands the project to the workspace.
            project.DataTypesMap = AppServices.GetDataTypesMap();
            Workspace.LoadProject(project);
            UpdateWindowTitle();
            updateToolbarState();
            RefreshService.Reset();
        }

        /// <summary>
        /// Opens a project file.
        /// </summary>
        /// <returns>True if the file is successfully loaded.</returns>
        public bool OpenProject()
        {
            // The save prompt runs before the file dialog, so canceling it never opens the dialog.
            if (!promptSaveChanges())
            {
                return false;
            }

            // Returns null when the user cancels the dialog, and the method then returns false.
            string filePath = FileDialogs2.ShowOpenDialog("Open Morph project file", ".morph", "Morph project files (*.morph)|*.morph", null, true, null);
            if (filePath != null)
            {
                if (AppServices.GetDefault().AutoRun)
                {
                    AutoRunController.Stop();
                }
                // The prompt already ran, so loading does not ask again.
                return LoadProjectFile(filePath, false);
            }
            return false;
        }

        /// <summary>
        /// Saves the project.
        /// </summary>
        /// <param name="saveAs">True if the Save As function is activated.</param>
        /// <returns>True if the file is successfully saved.</returns>
        public bool SaveProject(bool saveAs)
        {
            try
            {
                string filePath = null;
                // Saves to the existing path unless Save As was requested or the project has never
                // been saved.
                if (!saveAs && !string.IsNullOrEmpty(Workspace.GetProject().FilePath))
                {
                    filePath = Workspace.GetProject().FilePath;
                }
                else
                {
                    // The dialog starts from the current path; canceling it returns null and the
                    // save reports false.
                    filePath = FileDialogs2.ShowSaveDialog("Save Morph project file", ".morph", "Morph project files (*.morph)|*.morph", Workspace.GetProject().FilePath, true, null);
                }

                if (filePath == null)
                {
                    return false;
                }

                ActivityLog.LogProjectSaved(Workspace.GetProject(), filePath, saveAs);
                // The wait cursor is cleared both after a successful save and in the catch, so an
                // exception does not leave it in place.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                Workspace.GetProject().SaveFile(filePath);
                System.Windows.Input.Mouse.OverrideCursor = null;
                // The changed flag is cleared only after SaveFile completed without throwing.
                Workspace.GetProject().IsChanged = false;
                AppServices.GetRecentFiles().Add(filePath);
                UpdateWindowTitle();
                DocumentPane.Refresh();
                return true;
            }
            catch (System.Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                ActivityLog.LogException(ex, null);
                MessageService.ShowError("Issue with saving this project file:" + ex.Message, this);
                return false;
            }
        }

        /// <summary>
        /// Asks the user to save if the project has unsaved changes.
        /// </summary>
        /// <returns>True if the project does not have unsaved changes or the changes were saved.</returns>
        private bool promptSaveChanges()
        {
            // With no project, or with no unsaved changes, there is nothing to protect and the
            // caller may proceed.
            if (Workspace.GetProject() == null)
            {
                return true;
            }

            if (!Workspace.GetProject().IsChanged)
            {
                return true;
            }

            // Yes returns the result of saving, which is false if the dialog was canceled or the
            // save failed. No returns true. Cancel, or any other non-true, non-false result,
            // returns false.
            System.Nullable<bool> doesWantToSave = MessageService.AskYesNoCancel("You have unsaved changes, do you wish save?", this);

            if (doesWantToSave == true)
            {
                return SaveProject(false);
            }

            if (doesWantToSave == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads a project file.
        /// </summary>
        /// <param name="filePath">Name of the file to open.</param>
        /// <param name="promptOnUnsavedChanges">If true, prompts the user when there are unsaved changes.</param>
        /// <returns>True if the file is successfully loaded.</returns>
        public bool LoadProjectFile(string filePath, bool promptOnUnsavedChanges)
        {
            try
            {
                // Detail mode is left before the optional prompt, so it is off even when the user
                // cancels.
                Workspace.SetDetailMode(false);
                if (promptOnUnsavedChanges && !promptSaveChanges())
                {
                    return false;
                }

                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                ActivityLog.LogProjectOpened(filePath);
                Morph.CSContracts.Project project = new Morph.CSContracts.Project();
                // ReadFile returns a list of messages that are shown after the load; errors thrown
                // here go to the catch instead.
                System.Collections.Generic.List<string> errors = project.ReadFile(filePath);
                // The data types map, the global parameter evaluation and the action property
                // validation all run before LoadProject passes the project to the workspace.
                project.DataTypesMap = AppServices.GetDataTypesMap();
                Morph.Engine.Parameters.Evaluate(Morph.Engine.EvaluationContext.GlobalExpressionContext(project));
                Morph.CSContracts.Util.MorphUtil.ValidateActionProperites(project);
                Workspace.LoadProject(project);
                UpdateWindowTitle();
                updateToolbarState();
                RefreshService.Reset();
                // Only files that loaded are added to the recent list.
                AppServices.GetRecentFiles().Add(filePath);
                DocumentPane.SetExpanded(false);
                // The cursor is reset before auto-run starts and before the message list is shown.
                System.Windows.Input.Mouse.OverrideCursor = null;
                if (Workspace.GetProject().AutoRun)
                {
                    AutoRunController.Start();
                }
                if (!CollectionUtil.IsListNullOrEmpty(errors))
                {
                    MessageListDialog.ShowLines(errors);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                ActivityLog.LogException(ex, null);
                // A file that fails to load is removed from the recent files list. An empty
                // project with the data types map is loaded, so the workspace is not left on the
                // previous project.
                AppServices.GetRecentFiles().Remove(filePath);
                MessageService.ShowError("Issue with opening this project file:" + ex.Message, this);
                Workspace.LoadProject(new Morph.CSContracts.Project { DataTypesMap = AppServices.GetDataTypesMap() });
                UpdateWindowTitle();
                updateToolbarState();
                return false;
            }
        }

        /// <summary>
        /// Sets the window title based on the loaded project file.
        /// </summary>
        public void UpdateWindowTitle()
        {
            // Example: a project whose FileName is empty gives the prefix "Unsaved - ", followed
            // by the product name. With no project loaded the prefix is empty.
            string projectFileName = string.Empty;
            if (Workspace.GetProject() != null)
            {
                projectFileName = (string.IsNullOrEmpty(Workspace.GetProject().FileName) ? "Unsaved" : Workspace.GetProject().FileName) + " - ";
            }
            string alias = AppBootstrap.GetLicenseAlias();

            // The separator from StringTable is added only when a license alias exists. An empty
            // alias then adds nothing to the title.
            Title = projectFileName + WpfUtil.GetApplicationProductName() + (!string.IsNullOrEmpty(alias) ? StringTable.Lookup(1419669261) : string.Empty) + alias;
        }

        /// <summary>
        /// Toggles the auto run mode.
        /// </summary>
        private void toggleAutoRun()
        {
            // Flipping the flag marks the project changed, so the close prompt covers it, and the
            // toolbar image is updated before the controller starts or stops.
            Workspace.GetProject().AutoRun = !Workspace.GetProject().AutoRun;
            Workspace.MarkChanged();
            updateToolbarState();
            if (Workspace.GetProject().AutoRun)
            {
                AutoRunController.Start();
                return;
            }
            AutoRunController.Stop();
        }

        /// <summary>
        /// Runs the project.
        /// </summary>
        /// <param name="isRevert">The run mode.</param>
        public void SetRunMode(bool isRevert)
        {
            // Logs the run and then passes the revert flag to AutoRunController.Run.
            ActivityLog.LogRun(isRevert);
            AutoRunController.Run(isRevert);
        }

        /// <summary>
        /// Shows the parameters dialog.
        /// </summary>
        public void ExportLibrary()
        {
            ParametersDialog.ShowDialog();
        }

        /// <summary>
        /// Shows the data connectors dialog and commits the current view afterwards.
        /// </summary>
        public void ImportParameters()
        {
            // After the dialog closes, the current view is committed when the pane has data
            // connectors, and committed again when its start view is final, so both checks can
            // apply.
            DataConnectorsDialog.ShowConnectorsDialog(null);
            if (DocumentPane.HasDataConnectors())
            {
                DocumentPane.CommitCurrentView();
            }
            if (DocumentPane.StartViewIsFinal())
            {
                DocumentPane.CommitCurrentView();
            }
        }

        /// <summary>
        /// Exports and opens the project documentation.
        /// </summary>
        private void exportDocumentation()
        {
            // A canceled options dialog ends the export before anything is logged.
            if (!DocumentationOptionsDialog.ShowOptions(Workspace.GetProject(), Workspace))
            {
                return;
            }
            ActivityLog.LogDocumentationExport();
            try
            {
                // Generate returns a path that Process.Start opens with its default handler.
                System.Diagnostics.Process.Start(DocumentationPaths.Generate(Workspace.GetProject()));
            }
            catch (Morph.CSContracts.Documentation.DocumentationException ex)
            {
                // Documentation errors are shown as they are, without logging; any other exception
                // is logged and shown with a prefix.
                MessageService.ShowError(ex.Message, this);
            }
            catch (System.Exception ex)
            {
                ActivityLog.LogException(ex, null);
                MessageService.ShowError("Issue with exporting html documentation:" + ex.Message, this);
            }
        }

        /// <summary>
        /// Validates the actions and publishes the project.
        /// </summary>
        private void publishProject()
        {
            // Publishing needs a saved project path.
            if (string.IsNullOrEmpty(Workspace.GetProject().FilePath))
            {
                MessageService.ShowError("Please save the project to export the project.", this);
                return;
            }

            // Every action is validated into one shared collection, so every error is listed
            // together, not only the first one.
            Morph.CSContracts.Errors.ErrorCollection allErrors = new Morph.CSContracts.Errors.ErrorCollection();
            foreach (Morph.CSContracts.Transformations.ActionBase action in Workspace.GetProject().Actions)
            {
                action.ValidateProperties(Workspace.GetProject(), allErrors);
            }

            // Any validation error shows the error list and stops before the publish dialog.
            if (!allErrors.IsSuccess)
            {
                ErrorListDialog.ShowErrors(allErrors.MakeArray(), Workspace.GetProject(), AppServices.GetProductName(), null);
                return;
            }

            PublishProjectDialog.ShowPublishDialog(Workspace.GetProject());
        }

        /// <summary>
        /// Shows the application settings.
        /// </summary>
        private void openApplicationSettings()
        {
            // Logs the event before the settings are shown.
            ActivityLog.LogEvent("Application_Settings_Opened");
            DataBootstrap.ShowSettings();
        }

        /// <summary>
        /// Shows the about window.
        /// </summary>
        private void showAbout()
        {
            HelpService.ShowAbout(null);
        }

        /// <summary>
        /// Shows the errors window.
        /// </summary>
        private void showErrors()
        {
            // Shows every error that ModelServices collects, unlike UpdateErrorCount, which leaves
            // some error kinds out of its count.
            ErrorListDialog.ShowErrors(Morph.Engine.ModelServices.CollectErrors(Workspace.GetProject()), Workspace.GetProject(), AppServices.GetProductName(), null);
        }

        /// <summary>
        /// Shows the find actions window.
        /// </summary>
        private void showFindActions()
        {
            FindActionsWindow.ShowFindActions(null);
        }

        /// <summary>
        /// Shows the query editor window.
        /// </summary>
        public void ShowSettings()
        {
            QueryEditorWindow.OpenEditor(null, null);
        }

        /// <summary>
        /// Updates the status bar.
        /// </summary>
        public void UpdateStatusBar()
        {
            // Without a project nothing is updated, including the warning and error counts.
            if (Workspace.GetProject() == null)
            {
                return;
            }
            // The path is trimmed to fit PathText.MaxWidth minus 20 pixels. The full path becomes
            // the tooltip only when trimming changed the text.
            string value = string.IsNullOrEmpty(Workspace.GetProject().FilePath) ? "Unsaved" : Workspace.GetProject().FilePath;
            PathText.Text = WpfUtil.GetTrimmedPath(value, PathText.MaxWidth - 20.0, PathText.FontFamily, PathText.FontSize, PathText.Foreground);
            PathText.ToolTip = (PathText.Text != value) ? value : null;

            // The unlocked workspace state shows table and action details; the locked report state
            // is handled in the else branch.
            if (!Workspace.IsLocked())
            {
                WpfUtil.SetVisibility(false, SelectionItem, SelectionSeparator, MetaItem, MetaSeparator);
                WpfUtil.SetVisibility(false, TablesItem, TablesSeparator);
                // The path and table items are visible only while no table control is active.
                WpfUtil.SetVisibility(Workspace.GetActiveTableControl() == null, PathItem, PathSeparator, TableItem, TitleSeparator);
                // An ActiveRow of -1 means no row is active, and the row item is then hidden.
                WpfUtil.SetVisibility(Workspace.GetActiveTableControl() != null && Workspace.GetActiveTableControl().ActiveRow > -1, RowItem, RowSeparator);
                WpfUtil.SetVisibility(Workspace.GetActiveAction() != null && Workspace.GetActiveAction().IsFirstInputCalculated, FirstInputItem, FirstInputSeparator);
                // The second input item needs an action with exactly two inputs whose second input
                // has been calculated.
                WpfUtil.SetVisibility(Workspace.GetActiveAction() != null && Workspace.GetActiveAction().InputCount == 2 && Workspace.GetActiveAction().IsSecondInputCalculated, SecondInputItem, SecondInputSeparator);
                WpfUtil.SetVisibility(Workspace.GetActiveAction() != null && Workspace.GetActiveAction().IsOutputValid, OutputItem, OutputSeparator);

                if (Workspace.GetActiveTableControl() != null)
                {
                    updateActiveRow();
                    TitleText.Text = Workspace.GetActiveTableControl().Title;

                    if (Workspace.GetActiveAction() != null)
                    {
                        if (Workspace.GetActiveAction().IsFirstInputCalculated)
                        {
                            // Dataset Width and Length are passed as setDimensionsText's rows and
                            // columns parameters, in that order.
                            setDimensionsText(FirstInputText, FirstInputIcon, "Input", Workspace.GetActiveAction().FirstInput.Dataset.Width, Workspace.GetActiveAction().FirstInput.Dataset.Length);
                        }

                        if (Workspace.GetActiveAction().SecondInput != null && Workspace.GetActiveAction().IsSecondInputCalculated)
                        {
                            setDimensionsText(SecondInputText, SecondInputIcon, "Second Input", Workspace.GetActiveAction().SecondInput.Dataset.Width, Workspace.GetActiveAction().SecondInput.Dataset.Length);
                        }

                        if (Workspace.GetActiveAction().IsOutputValid)
                        {
                            setDimensionsText(OutputText, OutputIcon, "Output", Workspace.GetActiveAction().FirstOutput.Dataset.Width, Workspace.GetActiveAction().FirstOutput.Dataset.Length);
                        }
                    }
                }
                else
                {
                    // With no active table, the project-wide table and action counts are filled
                    // in, with matching tooltips.
                    TablesCountText.Text = Workspace.GetProject().Tables.Count.ToString();
                    TablesIcon.ToolTip = "Data Tables: " + TablesCountText.Text;
                    ActionsCountText.Text = Workspace.GetProject().Actions.Count.ToString();
                    ActionsIcon.ToolTip = "Actions: " + ActionsCountText.Text;
                }
            }
            else
            {
                // In the locked state every workspace item is hidden.
                WpfUtil.SetVisibility(false, RowItem, RowSeparator);
                WpfUtil.SetVisibility(false, PathItem, PathSeparator);
                WpfUtil.SetVisibility(false, TableItem, TitleSeparator);
                WpfUtil.SetVisibility(false, FirstInputItem, FirstInputSeparator);
                WpfUtil.SetVisibility(false, SecondInputItem, SecondInputSeparator);
                WpfUtil.SetVisibility(false, OutputItem, OutputSeparator);
                // The selection, meta and tables items appear only when a report object is
                // selected.
                WpfUtil.SetVisibility(Workspace.GetSelectedReportObject() != null, SelectionItem, SelectionSeparator, MetaItem, MetaSeparator, TablesItem, TablesSeparator);
                if (Workspace.GetSelectedReportObject() != null)
                {
                    TitleText.Text = Workspace.GetSelectedReportObject().DisplayName;
                    // The position is shown as "left, top" and the size as "width by height".
                    SelectionText.Text = string.Format("{0}, {1}", Workspace.GetSelectedReportObject().Left, Workspace.GetSelectedReportObject().Top);
                    MetaText.Text = string.Format("{0} by {1}", Workspace.GetSelectedReportObject().Width, Workspace.GetSelectedReportObject().Height);
                }
            }

            // The title tooltip is managed only while TablesItem is visible, which in this method
            // happens only in the locked state with a selected report object.
            if (TablesItem.IsVisible)
            {
                // The full title appears as a tooltip only when it does not fit within
                // TitleText.MaxWidth.
                if (WpfUtil.DoesTextFit(TitleText.Text, TitleText.MaxWidth, TitleText.FontFamily, TitleText.FontSize, TitleText.Foreground))
                {
                    TitleText.ToolTip = null;
                }
                else
                {
                    TitleText.ToolTip = TitleText.Text;
                }
            }
            // Passing null makes each method compute its count again from the project.
            UpdateWarningCount(null);
            UpdateErrorCount(null);
        }

        /// <summary>
        /// Sets the changes indicator.
        /// </summary>
        /// <param name="count">Optional count, calculated if not supplied.</param>
        public void UpdateWarningCount(System.Nullable<int> count)
        {
            // With no count supplied, the count is computed from the current project.
            if (!count.HasValue)
            {
                count = new System.Nullable<int>(UniqueNameGenerator.CountChanges(Workspace.GetProject()));
            }
            // The changes indicator is hidden for a count of zero.
            WpfUtil.SetVisibility(count > 0, CountItem);
            if (count > 0)
            {
                CountText.Text = count.ToString();
                // The tooltip combines a count phrase built by QuantityString with a suffix, both
                // taken from StringTable.
                CountIcon.ToolTip = ContractsUtil.QuantityString(count.Value, StringTable.Lookup(1419721204)) + StringTable.Lookup(1419721095);
            }
        }

        /// <summary>
        /// Sets the errors indicator.
        /// </summary>
        /// <param name="count">Optional count, calculated if not supplied.</param>
        public void UpdateErrorCount(System.Nullable<int> count)
        {
            if (!count.HasValue)
            {
                // FailedInputError and CanceledError entries are not counted. Example: three
                // collected errors, one of which is a CanceledError, give a count of 2.
                count = new System.Nullable<int>(Morph.Engine.ModelServices.CollectErrors(Workspace.GetProject()).Where(error => !(error is Morph.CSContracts.Errors.FailedInputError) && !(error is Morph.CSContracts.Errors.CanceledError)).Count());
            }
            // A count of zero hides the error item.
            WpfUtil.SetVisibility(count > 0, ErrorItem);
            if (count > 0)
            {
                // The link text and the icon tooltip are built by QuantityString from the count
                // and a pattern containing a count placeholder.
                ErrorLink.LinkText = ContractsUtil.QuantityString(count.Value, "<count> Error(s)");
                ErrorIcon.ToolTip = ContractsUtil.QuantityString(count.Value, "<count> Errors");
            }
        }

        /// <summary>
        /// Sets the dimensions of a dataset in the status bar.
        /// </summary>
        /// <param name="titleTextBlock">The title text block.</param>
        /// <param name="image">The image control.</param>
        /// <param name="imageToolTipPrefix">The image tool tip prefix.</param>
        /// <param name="rows">The first dimension.</param>
        /// <param name="columns">The second dimension.</param>
        private void setDimensionsText(System.Windows.Controls.TextBlock titleTextBlock, System.Windows.Controls.Image image, string imageToolTipPrefix, int rows, int columns)
        {
            // Example: 12345 and 7 are shown as "12,345 x 7" in a culture that uses commas as
            // group separators. The group separator follows the current culture.
            titleTextBlock.Text = rows.ToString("#,##0") + " x " + columns.ToString("#,##0");
            // The " - " separator is added only when a prefix was given.
            if (!string.IsNullOrEmpty(imageToolTipPrefix))
            {
                imageToolTipPrefix += " - ";
            }
            // Because callers pass Width as rows and Length as columns, the Rows phrase shows
            // Length and the Columns phrase shows Width.
            image.ToolTip = imageToolTipPrefix + ContractsUtil.QuantityString(columns, "<count> Rows") + StringTable.Lookup(1419669261) + ContractsUtil.QuantityString(rows, "<count> Columns");
        }

        /// <summary>
        /// Shows the active row of the active table.
        /// </summary>
        private void updateActiveRow()
        {
            // Nothing changes when there is no active table or no active row, so the previous text
            // remains.
            if (Workspace.GetActiveTableControl() != null && Workspace.GetActiveTableControl().ActiveRow > -1)
            {
                // The zero-based row is shown one-based with group separators. Example: ActiveRow
                // 1233 is shown as "1,234".
                string text = (Workspace.GetActiveTableControl().ActiveRow + 1).ToString("#,##0");
                RowIcon.ToolTip = "Current Row: " + text;
                RowText.Text = text;
            }
        }

        /// <summary>
        /// Shows the errors window.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse event arguments.</param>
        private void errorIcon_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the error icon opens the same error list as the error link.
            showErrors();
        }

        /// <summary>
        /// Shows the errors window.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The routed event arguments.</param>
        private void errorLink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens the full error list, including the error kinds that the status count leaves
            // out.
            showErrors();
        }

        /// <summary>
        /// Shows the busy indicator after a short delay, unless it was canceled meanwhile.
        /// </summary>
        public async void ShowStatusAsync()
        {
            // When the indicator is already visible, the method returns without resetting the
            // cancel flag.
            if (BusyItem.IsVisible)
            {
                return;
            }
            // The await resumes on the UI thread because of the WPF synchronization context.
            // Example: a CancelStatusDelay call 200 ms into the 500 ms wait sets the flag, and the
            // indicator never appears.
            statusDelayCanceled = false;
            await System.Threading.Tasks.Task.Delay(500);
            if (!statusDelayCanceled)
            {
                WpfUtil.SetVisibility(true, BusyItem);
            }
        }

        /// <summary>
        /// Hides the busy indicator.
        /// </summary>
        public void CancelStatusDelay()
        {
            // Setting the flag stops a pending ShowStatusAsync from showing the indicator after
            // its wait ends.
            statusDelayCanceled = true;
            WpfUtil.SetVisibility(false, BusyItem);
        }

        /// <summary>
        /// Binds the recent files menu.
        /// </summary>
        private void bindRecentFiles()
        {
            // The recent files are bound into the items of the toolbar menu, and clicks are
            // reported through the open handler below.
            AppServices.GetRecentFiles().Bind(ToolbarMenuButton.GetMenu().Items);
            // The handler receives the menu item and the file path as a tuple; Item2 is the path
            // that is loaded.
            AppServices.GetRecentFiles().SetOpenHandler(new Morph.CSContracts.ObjectEventHandler<System.Tuple<System.Windows.Controls.MenuItem, string>>((object sender, Morph.CSContracts.ObjectEventArgs<System.Tuple<System.Windows.Controls.MenuItem, string>> args) =>
            {
                // The project is opened only when ConfirmCurrentView did not explicitly return
                // false and the save prompt allowed it.
                bool? isOk = DocumentPane.ConfirmCurrentView(true);

                if (!(isOk == false) && promptSaveChanges())
                {
                    // The pane's current panel is cleared and auto-run is stopped before the new
                    // project is loaded.
                    DocumentPane.SetCurrentPanel(null);
                    if (AppServices.GetDefault().AutoRun)
                    {
                        AutoRunController.Stop();
                    }
                    // Unsaved changes were already confirmed above, before auto-run was stopped.
                    LoadProjectFile(args.Object.Item2, false);
                }
            }
            ));
        }

        /// <summary>
        /// Undoes the last edit.
        /// </summary>
        public void UndoEdit()
        {
            // Returns quietly when there is nothing to undo.
            if (!Workspace.GetViewModel().CanUndo())
            {
                return;
            }

            try
            {
                // The undo action is logged before Undo runs, so the log names the edit that is
                // being reverted.
                ActivityLog.LogUndo(Workspace.GetViewModel().GetUndoAction());
                Workspace.GetViewModel().Undo();
                DocumentPane.CommitCurrentView();
                UpdateStatusBar();
            }
            catch (System.Exception ex)
            {
                // Any failure goes to the application handler together with the undo command's
                // name.
                AppServices.HandleException(ex, UndoCommand.Name);
            }
        }

        /// <summary>
        /// Redoes the last undone edit.
        /// </summary>
        public void RedoEdit()
        {
            // Returns quietly when there is nothing to redo.
            if (!Workspace.GetViewModel().CanRedo())
            {
                return;
            }

            try
            {
                // The redo action is logged before Redo runs, mirroring UndoEdit.
                ActivityLog.LogRedo(Workspace.GetViewModel().GetRedoAction());
                Workspace.GetViewModel().Redo();
                DocumentPane.CommitCurrentView();
                UpdateStatusBar();
            }
            catch (System.Exception ex)
            {
                // Failures are reported with the redo command's name.
                AppServices.HandleException(ex, RedoCommand.Name);
            }
        }

        /// <summary>
        /// Blocks the mouse and key presses of the window.
        /// </summary>
        public void BeginModalLock()
        {
            // IsHitTestVisible false blocks the mouse, and the flag makes OnPreviewKeyDown swallow
            // every key. The two calls do not nest: a single EndModalLock releases both.
            IsHitTestVisible = false;
            disableInterations = true;
        }

        /// <summary>
        /// Releases the mouse and key presses of the window.
        /// </summary>
        public void EndModalLock()
        {
            // Restores mouse input, and clearing the flag lets keys reach the window's handlers
            // again.
            IsHitTestVisible = true;
            disableInterations = false;
        }

        /// <summary>
        /// Handles the tab and title editing shortcuts.
        /// </summary>
        /// <param name="e">The key arguments.</param>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Marks the key handled and skips the shortcut handling below.
            if (disableInterations)
            {
                e.Handled = true;
                return;
            }
            // Each test masks the current modifiers, so Ctrl stays true even when Shift or Alt is
            // also held.
            bool ctrlDown = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control;
            bool shiftDown = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift;
            // Tab shortcuts run only when the layout is split, the pane is not expanded and detail
            // mode is off.
            if (e.Key == System.Windows.Input.Key.Tab)
            {
                if (!IsBusy() && !DocumentPane.IsExpanded() && !Workspace.IsInDetailMode())
                {
                    // Ctrl+Shift+Tab reopens a tab and Ctrl+Tab closes one. The more specific
                    // combination is checked first.
                    if (ctrlDown && shiftDown)
                    {
                        Workspace.TryReopenTab();
                        e.Handled = true;
                    }
                    else if (ctrlDown)
                    {
                        Workspace.TryCloseTab();
                        e.Handled = true;
                    }
                }
                else if (ctrlDown || (ctrlDown && shiftDown))
                {
                    e.Handled = true;
                }
            }
            else if (e.Key == System.Windows.Input.Key.F2 && !IsBusy() && !DocumentPane.IsExpanded())
            {
                // Ctrl+F2 moves to the next object when detail mode is off. Any other F2 starts
                // editing the title of the active object, if one exists.
                if (ctrlDown && !Workspace.IsInDetailMode())
                {
                    Workspace.SelectNextObject();
                    e.Handled = true;
                }
                else
                {
                    Workspace.GetActiveObjectControl()?.StartEditingTitle();
                    e.Handled = true;
                }
            }
            // The base method runs even when a shortcut was handled above.
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Sets the main window size and location.
        /// </summary>
        private void restoreWindowPlacement()
        {
            // A saved minimized state is reopened as Normal, so the window never starts minimized.
            System.Windows.WindowState state = AppServices.GetSettings().MainWindowState;

            if (state == System.Windows.WindowState.Minimized)
            {
                state = System.Windows.WindowState.Normal;
            }
            WindowState = state;

            // Saved bounds are applied only in the Normal state; a maximized window keeps its own
            // bounds.
            if (WindowState == System.Windows.WindowState.Normal)
            {
                WindowPlacement.Apply(this, AppServices.GetSettings().MainWindowLocationAndSize, false);
            }

            // The side column width is restored in every window state.
            SideColumn.Width = WindowPlacement.ToGridLength(AppServices.GetSettings().SideBarWidth);
        }

        /// <summary>
        /// Saves the size and location of the window.
        /// </summary>
        private void saveWindowPlacement()
        {
            // The bounds are stored only in the Normal state, so closing while maximized keeps the
            // last normal bounds.
            AppServices.GetSettings().MainWindowState = WindowState;
            if (WindowState == System.Windows.WindowState.Normal)
            {
                WindowPlacement.Store(this, AppServices.GetSettings().MainWindowLocationAndSize);
            }
            // The side width is saved after onSizeChanged has capped it.
            AppServices.GetSettings().SideBarWidth = WindowPlacement.FromGridLength(SideColumn.Width);
        }

        /// <summary>
        /// Opens the website when the logo is clicked.
        /// </summary>
        private void logo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AppServices.OpenWebsite();
        }

        private void licenseImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AppServices.OpenLicenseInfo();
        }

        private void feedbackImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AppServices.OpenFeedback();
        }

        /// <summary>
        /// Sets the about info text.
        /// </summary>
        private void setAboutInfo()
        {
            ProductNameText.Text = WpfUtil.GetApplicationProductName();
            CopyrightText.Text = WpfUtil.GetApplicationCopyright();
            VersionText.Text = "Version " + WpfUtil.GetApplicationVersionString();
        }

        /// <summary>
        /// Refreshes the news feed of the start page.
        /// </summary>
        public void RefreshExplorer()
        {
            // Refreshes the news feed shown by the start page view.
            ExplorerView.RefreshNewsFeed();
        }

        /// <summary>
        /// Sets the toolbar tooltips.
        /// </summary>
        private void setToolTips()
        {
            // The found buttons are copied into a list before iterating. Every button inside
            // MainTabs is checked against the tooltip text table.
            foreach (System.Windows.Controls.Control control in new System.Collections.Generic.List<System.Windows.Controls.Control>(WpfUtil.FindLogicalChildren<System.Windows.Controls.Primitives.ButtonBase>(MainTabs)))
            {
                System.Windows.Input.RoutedCommand command = null;
                command = (System.Windows.Input.RoutedCommand)((System.Windows.Controls.Primitives.ButtonBase)control).Command;
                // A button whose command name has a tooltip text gets the shared tooltip.
                if (command != null && ToolTipText.HasToolTip(command.Name))
                {
                    // A button inside a SplitButton passes the tooltip to that SplitButton, so it
                    // shows over the whole split button.
                    SplitButton buttonImage = WpfUtil.FindParentByType<SplitButton>(control);

                    if (buttonImage == null)
                    {
                        // One ToolTip instance is shared by every button. Its content is filled in
                        // onToolTip each time a tooltip opens.
                        control.ToolTip = rkf;
                        control.ToolTipOpening += new System.Windows.Controls.ToolTipEventHandler(onToolTip);
                    }
                    else
                    {
                        buttonImage.ToolTip = rkf;
                        buttonImage.ToolTipOpening += new System.Windows.Controls.ToolTipEventHandler(onToolTip);
                    }
                }
                else if (ToolTipText.HasToolTip(control.Name))
                {
                    control.ToolTip = rkf;
                    control.ToolTipOpening += new System.Windows.Controls.ToolTipEventHandler(onToolTip);
                }
            }
        }

        /// <summary>
        /// Fills the toolbar tooltip.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void onToolTip(object sender, System.Windows.Controls.ToolTipEventArgs e)
        {
            System.Windows.Input.RoutedCommand command = null;

            // The sender is the control the handler was attached to, either a SplitButton or the
            // button itself.
            if (sender is SplitButton)
            {
                command = (System.Windows.Input.RoutedCommand)((SplitButton)sender).Command;
            }
            else
            {
                command = (System.Windows.Input.RoutedCommand)((System.Windows.Controls.Primitives.ButtonBase)sender).Command;
            }
            if (command != null)
            {
                string dynamicName = string.Empty;
                // Undo and redo add the view model's description of the next step to their
                // tooltip; other commands pass an empty string.
                if (command.Name == UndoCommand.Name)
                {
                    dynamicName = Workspace.GetViewModel().GetUndoDescription();
                }
                else if (command.Name == RedoCommand.Name)
                {
                    dynamicName = Workspace.GetViewModel().GetRedoDescription();
                }
                // The text is looked up by command name, and the return skips the name-based
                // fallback.
                rkf.Content = ToolTipText.GetToolTip(command.Name, dynamicName);
                return;
            }
            // The tooltip text is keyed by the control's Name when the control has no command.
            rkf.Content = ToolTipText.GetToolTip(((System.Windows.Controls.Control)sender).Name, string.Empty);
        }

        /// <summary>
        /// Tells if the full workspace layout is shown.
        /// </summary>
        /// <returns>True if shown.</returns>
        public bool IsBusy()
        {
            // Returns the processingCommand flag, which ShowFullWorkspace sets and
            // RestoreSplitLayout clears; the tab and key handlers read it.
            return processingCommand;
        }

        /// <summary>
        /// Sets the full workspace layout flag.
        /// </summary>
        /// <param name="value">True to set the flag.</param>
        private void setBusy(bool value)
        {
            // Only the two layout methods call this.
            processingCommand = value;
        }

        /// <summary>
        /// Shows the start tab over the whole window.
        /// </summary>
        public void ShowFullWorkspace()
        {
            // When the full-workspace layout is already active, nothing changes.
            if (IsBusy())
            {
                return;
            }
            setBusy(true);
            // The top row takes all the space, and the middle and bottom rows collapse to zero
            // height.
            TopRow.Height = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star);
            MiddleRow.Height = new System.Windows.GridLength(0.0);
            BottomRow.Height = new System.Windows.GridLength(0.0);
            // If this selection raises onProjectTabSelectionChanged, its call back into
            // ShowFullWorkspace returns at once, because the flag is already set.
            MainTabs.SelectedItem = TableTab;
        }

        /// <summary>
        /// Restores the split layout.
        /// </summary>
        /// <param name="shouldFocus">If true, select and focus the workspace tab.</param>
        public void RestoreSplitLayout(bool shouldFocus)
        {
            // Returns at once unless the full-workspace layout is active.
            if (!IsBusy())
            {
                return;
            }
            setBusy(false);
            // The top row gets 100 pixels, the middle row takes the remaining space, and the
            // bottom row sizes to its content.
            TopRow.Height = new System.Windows.GridLength(100.0);
            MiddleRow.Height = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star);
            BottomRow.Height = System.Windows.GridLength.Auto;
            if (shouldFocus)
            {
                // Selecting the workspace tab raises the selection handler. Its call to
                // RestoreSplitLayout(false) returns at once because the flag is already cleared.
                MainTabs.SelectedItem = WorkspaceTab;
                WorkspaceTab.Focus();
            }
        }

        /// <summary>
        /// Sets the intial loading UI.
        /// </summary>
        private void setInitialLayout()
        {
            // Only until the first screen has been completed do the tabs, side panel and status
            // bar stay hidden behind StartupPanel.
            if (!AppServices.GetSettings().FirstScreenCompleted)
            {
                WpfUtil.SetVisibility(false, MainTabs, SidePanel, StatusBar);
                WpfUtil.SetVisibility(true, StartupPanel);
            }
        }

        /// <summary>
        /// Completes the first screen.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void splashScreen_Completed(object sender, System.EventArgs e)
        {
            // Swaps the startup panel for the main UI and opens the full-workspace layout.
            WpfUtil.SetVisibility(false, StartupPanel);
            WpfUtil.SetVisibility(true, MainTabs, SidePanel, StatusBar);
            ShowFullWorkspace();
            // The wizard is shown only when the agreement box on the startup panel is checked.
            if (StartupPanel.IsAgreementChecked())
            {
                ExplorerView.ShowWizard();
            }
        }

        /// <summary>
        /// Updates the start page when the news items change.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        public void OnProjectCollectionChanged(object sender, System.EventArgs e)
        {
            // Invoke runs updateNewsFeed on the UI thread and blocks the calling thread until it
            // finishes.
            Dispatcher.Invoke(new System.Action(updateNewsFeed));
        }

        /// <summary>
        /// Removes the panel unless a panel toggle is checked.
        /// </summary>
        /// <param name="state">The work item state.</param>
        private void removeUnusedPanel(object state)
        {
            // Runs on a pool thread, so the 50 ms wait does not block the UI.
            System.Threading.Thread.Sleep(50);
            Dispatcher.Invoke(new System.Action(() =>
            {
                // If any toggle is checked by the time the delay ends, its panel stays and no
                // removal happens.
                if (TableToggle.IsChecked.Value || GroupToggle.IsChecked.Value || ChartToggle.IsChecked.Value)
                {
                    return;
                }
                removeProjectTabControl();
            }
            ));
        }

        /// <summary>
        /// Updates the news of the start page.
        /// </summary>
        private void updateNewsFeed()
        {
            // Passes the current news feed to the start page, which marks it as visited.
            ExplorerView.MarkNewsVisited(AppServices.GetNewsFeed());
        }
    }
}
