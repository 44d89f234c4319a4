/*
 * Runs the main editor window. It declares the application's routed commands, each named by a
 * ResourceLookup key, and OnCommandCanExecute and OnCommandExecuted enable and dispatch them by
 * comparing the command's name with those same keys. The window owns the current Project and
 * coordinates the Workspace, its DetailsPanel and ModuleBar, the main tabs and the status bar.
 * Before most work that leaves the current detail content, it calls ApplyContentState and stops if
 * that returns false. Replacing the project goes through ConfirmSaveChanges and then
 * ResetAfterProjectLoad. RefreshViewState and RefreshStatusBar rebuild the visible state from the
 * project and workspace after commands, tab switches and workspace changes.
 */
using Morph.CSContracts;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

// ReSharper disable All

namespace Editors
{
    /// <summary>
    /// Interaction logic for SimpleMain.xaml
    /// </summary>
    internal sealed partial class MainWindow : Window, IWindowHost
    {
        #region zDeclarations
        /// <summary>
        /// The handlers identify a command only by this name, so the key a command is created with
        /// must match the key tested in the handlers. ToggleAutoRunCommand runs ToggleAutoRun and
        /// skips the ApplyContentState gate. While the selected module's AutoRun is still off, it
        /// must first pass the same ConfirmApply and fallback checks as publishing.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleAutoRunCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683508), typeof(MainWindow));
        /// <summary>
        /// Bound to F5. It is enabled while the workspace reports uncalculated actions and runs
        /// PublishSelectedModule(false) once the publish confirmations and a non-warning
        /// ApplyContentState pass.
        /// </summary>
        public static System.Windows.Input.RoutedCommand PublishCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683494), typeof(MainWindow));
        /// <summary>
        /// Bound to Ctrl+F5. It is enabled when the project has model objects and runs
        /// PublishSelectedModule(true), so AutoRunner.Run receives force set, behind the same gates
        /// as PublishCommand.
        /// </summary>
        public static System.Windows.Input.RoutedCommand PublishForcedCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683484), typeof(MainWindow));
        /// <summary>
        /// Enabled by Workspace.CanRunActiveAction. It runs Workspace.RunActiveAction.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ResetWorkspaceCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683468), typeof(MainWindow));
        /// <summary>
        /// Bound to F6 and enabled by the fallback branch. It runs ModuleRunner.RunSelected, and
        /// its ApplyContentState call is made with the warning flag set.
        /// </summary>
        public static System.Windows.Input.RoutedCommand RunModuleCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683580), typeof(MainWindow));
        /// <summary>
        /// Enabled when the project has model objects. It starts BeginDocumentation after a warning
        /// ApplyContentState.
        /// </summary>
        public static System.Windows.Input.RoutedCommand HelpCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683559), typeof(MainWindow));
        /// <summary>
        /// Enabled when the project has model objects. It starts BeginReport after a warning
        /// ApplyContentState.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ExportReportCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683523), typeof(MainWindow));
        /// <summary>
        /// Enabled by CanExportProject. It runs OpenInViewer, which may require saving first.
        /// </summary>
        public static System.Windows.Input.RoutedCommand OpenInViewerCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683389), typeof(MainWindow));
        /// <summary>
        /// Enabled by the fallback branch. It runs UpdateThumbnail.
        /// </summary>
        public static System.Windows.Input.RoutedCommand EditThumbnailCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683374), typeof(MainWindow));
        /// <summary>
        /// Bound to Ctrl+T. It runs ShowDataTab, which leaves edit mode, selects HomeTab and
        /// activates DataPanel.
        /// </summary>
        public static System.Windows.Input.RoutedCommand NewTabCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683344), typeof(MainWindow));
        /// <summary>
        /// Bound to Ctrl+D. It runs DeriveTable(false, false) on the action editor in report mode
        /// and on the workspace otherwise.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleDetailsCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683330), typeof(MainWindow));
        /// <summary>
        /// Bound to Ctrl+Shift+D. It uses the same routing as ToggleDetailsCommand but calls
        /// DeriveTable(true, true).
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleDetailsExtendedCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683440), typeof(MainWindow));
        /// <summary>
        /// Enabled by the fallback branch. It runs Workspace.AddTable(false).
        /// </summary>
        public static System.Windows.Input.RoutedCommand SelectAllCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683420), typeof(MainWindow));
        /// <summary>
        /// RefreshViewState gives this command the Delete key only while the report view is hidden.
        /// It is enabled when the workspace can edit a title and the detail width is not fixed, and
        /// it runs EditActiveTitle without the ApplyContentState gate.
        /// </summary>
        public static System.Windows.Input.RoutedCommand DeleteCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167736912), typeof(MainWindow));
        /// <summary>
        /// Enabled by CanStartTitleEdit. It runs Workspace.StartTitleEdit.
        /// </summary>
        public static System.Windows.Input.RoutedCommand RenameCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167644522), typeof(MainWindow));
        /// <summary>
        /// Bound to Ctrl+M. It is enabled by CanMoveObjectToGroup and runs MoveObjectToGroup on the
        /// action editor in report mode and on the workspace otherwise.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ShowMetricsCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167643381), typeof(MainWindow));
        /// <summary>
        /// Bound to Ctrl+Shift+M. It runs MoveObjectToNewGroup and passes true on the workspace
        /// path.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ShowReportCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167683394), typeof(MainWindow));
        /// <summary>
        /// Enabled by CanRecalculateActions. It runs ShowColumnDialog, which calls
        /// ColumnDialogs.Show(null).
        /// </summary>
        public static System.Windows.Input.RoutedCommand HelpIndexCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684789), typeof(MainWindow));
        /// <summary>
        /// Enabled by CanFitActiveColumns. It fits the active table control's columns and skips the
        /// ApplyContentState gate.
        /// </summary>
        public static System.Windows.Input.RoutedCommand FitColumnsCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684763), typeof(MainWindow));
        /// <summary>
        /// Bound to Ctrl+B. It is enabled when an active action has valid output and runs
        /// AddSandbox(null, false, false).
        /// </summary>
        public static System.Windows.Input.RoutedCommand OpenBrowserCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684746), typeof(MainWindow));
        /// <summary>
        /// Bound to Ctrl+Shift+B. It uses the same enable test as OpenBrowserCommand and runs
        /// AddSandbox(null, true, true).
        /// </summary>
        public static System.Windows.Input.RoutedCommand OpenBrowserFullCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684857), typeof(MainWindow));
        /// <summary>
        /// Runs ModuleBar.AddModule(true).
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleNavigatorCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684838), typeof(MainWindow));
        /// <summary>
        /// Runs ModuleBar.RenameModule.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleTopologyCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684822), typeof(MainWindow));
        /// <summary>
        /// Bound to Ctrl+Q. It is enabled by CanShowSheet and runs Workspace.ApplyTableEdit(true).
        /// </summary>
        public static System.Windows.Input.RoutedCommand CloseProjectCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684667), typeof(MainWindow));
        /// <summary>
        /// Enabled by CanCutActions. It runs CutActions and skips the ApplyContentState gate.
        /// </summary>
        public static System.Windows.Input.RoutedCommand SaveCopyCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684651), typeof(MainWindow));
        /// <summary>
        /// Enabled by CanMoveActionsUp. It runs MoveActionsUp.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleLogCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684639), typeof(MainWindow));
        /// <summary>
        /// Enabled by CanMoveActionsDown. It runs MoveActionsDown.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleOutputCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684609), typeof(MainWindow));
        /// <summary>
        /// Enabled by CanSplitTable. It runs SplitTable.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleLayoutCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684714), typeof(MainWindow));
        /// <summary>
        /// Enabled by CanMergeTable. It runs MergeTable.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleGridCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684703), typeof(MainWindow));
        /// <summary>
        /// Bound to Ctrl+Z. It is enabled by ChangeNotifier.CanUndo and runs RunPrimaryAction. Its
        /// name also makes the help tooltip show the undo hint.
        /// </summary>
        public static System.Windows.Input.RoutedCommand UndoCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167641550), typeof(MainWindow));
        /// <summary>
        /// Bound to Ctrl+Y. It is enabled by ChangeNotifier.CanRedo and runs RunSecondaryAction.
        /// Its name makes the help tooltip show the redo hint.
        /// </summary>
        public static System.Windows.Input.RoutedCommand RedoCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167641403), typeof(MainWindow));
        /// <summary>
        /// Uses the workspace's own CanUndo and Undo, which are separate from the ChangeNotifier
        /// history. It skips the ApplyContentState gate.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleFilterCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684684), typeof(MainWindow));
        /// <summary>
        /// Uses the workspace's own CanRedo and Redo. It skips the ApplyContentState gate.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleSortCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167685042), typeof(MainWindow));
        /// <summary>
        /// Enabled only while the workspace is in edit mode. It runs SetEditMode(false).
        /// </summary>
        public static System.Windows.Input.RoutedCommand CloseDetailsCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167685025), typeof(MainWindow));
        /// <summary>
        /// Runs AddSandbox(null) on the action editor.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ResetViewCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167685002), typeof(MainWindow));
        /// <summary>
        /// Runs ShowNullPane on the detail host.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ValidateCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167685115), typeof(MainWindow));
        /// <summary>
        /// RefreshViewState gives this command the Delete key only while the report view is shown.
        /// It is enabled when a report object is selected, and it deletes that object.
        /// </summary>
        public static System.Windows.Input.RoutedCommand DeleteSelectionCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167685101), typeof(MainWindow));
        /// <summary>
        /// Runs Workspace.TogglePageBorders.
        /// </summary>
        public static System.Windows.Input.RoutedCommand CopyModelCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167685076), typeof(MainWindow));
        /// <summary>
        /// Runs Workspace.EditPageSetup.
        /// </summary>
        public static System.Windows.Input.RoutedCommand PasteCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684922), typeof(MainWindow));
        /// <summary>
        /// Opens StructureViewer on the workspace.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ShowStructureCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684906), typeof(MainWindow));
        /// <summary>
        /// Opens ExtensionHost.
        /// </summary>
        public static System.Windows.Input.RoutedCommand OpenLibraryCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684888), typeof(MainWindow));
        /// <summary>
        /// Closes the window and skips the ApplyContentState gate, because OnClosing makes its own
        /// content and save checks.
        /// </summary>
        public static System.Windows.Input.RoutedCommand CloseWindowCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684879), typeof(MainWindow));
        /// <summary>
        /// Bound to F1. It runs CommandContext.ShowHelp and skips the gate.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ShowAboutCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684868), typeof(MainWindow));
        /// <summary>
        /// Bound to Shift+F1. It runs CommandContext.ToggleHelp and skips the gate.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleHelpCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684977), typeof(MainWindow));
        /// <summary>
        /// Runs ShowStatistics, which logs the command and shows usage statistics. It skips the
        /// gate.
        /// </summary>
        public static System.Windows.Input.RoutedCommand RestartEngineCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167757015), typeof(MainWindow));
        /// <summary>
        /// Runs ShowUpdates, which calls UpdateChecker.Check(null), after a warning
        /// ApplyContentState.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ShowSettingsCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684966), typeof(MainWindow));
        /// <summary>
        /// Runs PrintProject after a warning ApplyContentState.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ShowOptionsCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167759650), typeof(MainWindow));
        /// <summary>
        /// Enabled by CanShowMetadata. It runs Workspace.ShowMetadata.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ShowProjectInfoCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684948), typeof(MainWindow));
        /// <summary>
        /// Bound to Ctrl+C. It is enabled by CanCopySelection and copies from the active table
        /// control.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ShowUpdatesCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167766807), typeof(MainWindow));
        /// <summary>
        /// Bound to F7. It opens UpdatesDialog after a warning ApplyContentState.
        /// </summary>
        public static System.Windows.Input.RoutedCommand CheckForUpdatesCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167684280), typeof(MainWindow));
        /// <summary>
        /// Bound to F8. It runs MenuHelper.Show.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ShowAboutBoxCommand = new System.Windows.Input.RoutedCommand(ResourceLookup.Get(167714677), typeof(MainWindow));
        #endregion

        #region Constructor & Private Methods
        /// <summary>
        /// Assigned only through SetCurrentProject, which also passes it to the module bar. Writing
        /// the field directly would leave the bar showing the old project.
        /// </summary>
        private Morph.CSContracts.Project currentProject;
        /// <summary>
        /// HideSavingIndicator sets this flag so that a ShowSavingIndicator call still waiting on
        /// its delay does not reveal the item afterwards.
        /// </summary>
        private bool savingHidden;
        /// <summary>
        /// While true, OnPreviewKeyDown swallows every key. BeginInputLock and EndInputLock set it
        /// together with IsHitTestVisible, so mouse and keyboard are blocked together.
        /// </summary>
        private bool inputLocked;
        /// <summary>
        /// Records whether the editor row fills the window. ExpandEditor and CollapseEditor check
        /// it so that a repeated call does nothing.
        /// </summary>
        private bool editorExpanded;
        /// <summary>
        /// One ToolTip instance shared by every button that AttachHelpToolTips equips.
        /// OnHelpToolTipOpening rewrites its Content just before each display.
        /// </summary>
        private readonly ToolTip helpToolTip = new ToolTip();

        /// <summary>
        /// InitializeComponent must run first because every later step uses named XAML elements.
        /// The workspace is then linked to this window and to the hooks, undo notifier and sort
        /// service, and the detail host and module bar get their references. Gestures, saved
        /// placement and the recent-file menu are set up, and storage, server-link and license
        /// events are subscribed. No project exists yet; OnWindowLoaded creates or opens one.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.Icon = CommandContext.GetIcon();
            this.Workspace.SetProjectPresenter(this);
            this.SetProductInfo();
            WorkspaceHooks.Attach(this.Workspace);
            ChangeNotifier.Attach(this.Workspace);
            ColumnSortService.Attach(this.Workspace);
            GetDetailHost().SetState(this.Workspace);
            this.Workspace.GetActionEditor().SetPalette(this.ActionPaletteView);
            this.Workspace.GetActionEditor().SetThemeSelector(this.ThemeSelector);
            GetModuleBar().AttachWorkspace(this.Workspace);
            GetModuleBar().AttachWindow(this);
            this.RegisterInputGestures();
            this.RestoreWindowState();
            this.RegisterRecentFiles();
            // Tab changes are caught on the items view's CurrentChanging so OnTabChanging can
            // cancel a change that the detail host refuses to apply.
            this.MainTabs.Items.CurrentChanging += this.OnTabChanging;
            // A change of server link or space can change the storage name shown in the status
            // bar.
            ServerConnections.SubscribeLinkChanged(delegate(object sender, System.EventArgs e)
            {
                this.RefreshStorageStatus();
            });
            ServerConnections.SubscribeSpaceChanged(delegate(object sender, System.EventArgs e)
            {
                this.RefreshStorageStatus();
            });
            StorageSettings.SubscribeChanged(this.OnStorageChanged);
            OrderContext.SubscribeStatusChanged(this.OnLicenseStatusChanged);
            // Runs last so the splash can hide the tabs, workspace and status bar after they have
            // been set up.
            ShowStartupSplashIfNeeded();
        }

        /// <summary>
        /// Reads DetailsPanel from the Workspace on each call instead of caching it, so the result
        /// follows whatever the workspace exposes.
        /// </summary>
        public DetailHost GetDetailHost()
        {
            return this.Workspace.DetailsPanel;
        }

        public ModuleTabs GetModuleBar()
        {
            return this.Workspace.ModuleBar;
        }

        /// <summary>
        /// If CommandContext reports a shutdown, all checks are skipped and closing proceeds.
        /// Otherwise the selected module is run, the sheet selection is cleared and the detail
        /// content is applied with a warning. A false result, or a cancelled save prompt, cancels
        /// the close. The detail host is disposed and window state saved only after both checks
        /// pass, so a cancelled close leaves the panel usable.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!CommandContext.IsShuttingDown())
            {
                this.Workspace.RunModule();
                this.Workspace.ClearSheetSelection();
                var b = this.GetDetailHost().ApplyContentState(true);
                // ApplyContentState returns bool?, and this test is true only for false. Null and
                // true both let closing continue. The same pattern is used throughout the class.
                if (!b.GetValueOrDefault() && b.HasValue)
                {
                    e.Cancel = true;
                    return;
                }
                if (!this.ConfirmSaveChanges())
                {
                    e.Cancel = true;
                    return;
                }

                this.GetDetailHost().Dispose();
                this.SaveWindowState();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Input lock marks every key as handled, so routed handlers that skip handled events
        /// ignore it, and returns before the checks below.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (this.inputLocked)
            {
                e.Handled = true;
                return;
            }
            // The masks test single modifier bits, so extra modifiers don't block a match. For
            // example, Ctrl+Alt still counts as Ctrl held.
            bool isControlDown = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control;
            bool isShiftDown = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift;
            // Tab with Ctrl reorders workspace items only when the editor is collapsed, the detail
            // width is not fixed and nothing is being edited. In the other cases Ctrl+Tab is still
            // marked handled, so it goes no further as a KeyDown.
            if (e.Key == System.Windows.Input.Key.Tab)
            {
                if (!this.IsEditorExpanded() && !this.GetDetailHost().IsWidthFixed() && !this.Workspace.IsInEditMode())
                {
                    // Shift is tested together with Ctrl first because the Ctrl-only branch would
                    // match both. Ctrl+Shift+Tab moves items down and Ctrl+Tab moves them up.
                    if (isControlDown && isShiftDown)
                    {
                        this.Workspace.MoveItemsDown();
                        e.Handled = true;
                    }
                    else if (isControlDown)
                    {
                        this.Workspace.MoveItemsUp();
                        e.Handled = true;
                    }
                }
                else
                {
                    // This condition is true whenever Ctrl is held. Plain Tab stays unhandled, so
                    // focus navigation still works.
                    if (isControlDown || (isControlDown && isShiftDown))
                    {
                        e.Handled = true;
                    }
                }
            }
            else if (e.Key == System.Windows.Input.Key.F2)
            {
                // F2 is left unhandled while the editor is expanded or the detail width is fixed.
                if (!this.IsEditorExpanded() && !this.GetDetailHost().IsWidthFixed())
                {
                    // Ctrl+F2 outside edit mode refreshes the sheet selection. Plain F2, or
                    // Ctrl+F2 while editing, starts editing the title.
                    if (isControlDown && !this.Workspace.IsInEditMode())
                    {
                        this.Workspace.RefreshSheetSelection();
                        e.Handled = true;
                    }
                    else
                    {
                        this.Workspace.StartEditingTitle2();
                        e.Handled = true;
                    }
                }
            }
            else if (e.Key == System.Windows.Input.Key.PageDown)
            {
                // Ctrl+PageDown and Ctrl+PageUp step through the module bar. In edit mode they are
                // left for the editor.
                if (isControlDown && !this.Workspace.IsInEditMode())
                {
                    this.GetModuleBar().SelectNext();
                    e.Handled = true;
                }
            }
            else if (e.Key == System.Windows.Input.Key.PageUp)
            {
                if (isControlDown && !this.Workspace.IsInEditMode())
                {
                    this.GetModuleBar().SelectPrevious();
                    e.Handled = true;
                }
            }

            // Reached for every key when input is not locked, whether or not a branch above marked
            // it handled.
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// The start panel is initialized and help tooltips attached after the tab buttons exist,
        /// because AttachHelpToolTips walks MainTabs' logical children. The startup project is
        /// opened before the status bar is drawn, since RefreshStatusBar returns early with no
        /// project. The news CollectionChanged handler is attached before Load, so items added by
        /// that load reach the start panel.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            this.StartPanelView.Initialize();
            AttachHelpToolTips();
            OpenStartupProject();
            this.RefreshStatusBar(false);
            WpfUtil.DoEvents();
            // focus the active tab as it is not done by default
            TabItem selectedTab = this.MainTabs.SelectedItem as TabItem;
            if (selectedTab != null)
            {
                selectedTab.Focus();
            }
            CommandContext.GetUsageStatistics().Start();
            CommandContext.GetNewsFeed().Items.CollectionChanged += this.OnDatasetsChanged;

            if (CommandContext.GetSettings().EnableNews)
            {
                CommandContext.GetNewsFeed().Load();
            }
        }

        /// <summary>
        /// The gestures are added to static commands, so every window sharing those commands sees
        /// them. Pairs such as F5 and Ctrl+F5, or Ctrl+B and Ctrl+Shift+B, stay distinct because a
        /// KeyGesture matches the exact modifier set. The Delete key is not registered here;
        /// RefreshViewState assigns it.
        /// </summary>
        private void RegisterInputGestures()
        {
            NewTabCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.T, System.Windows.Input.ModifierKeys.Control));
            OpenBrowserCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.B, System.Windows.Input.ModifierKeys.Control));
            OpenBrowserFullCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.B, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift));

            PublishCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F5));
            PublishForcedCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F5, System.Windows.Input.ModifierKeys.Control));
            RunModuleCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F6));

            UndoCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Z, System.Windows.Input.ModifierKeys.Control));
            RedoCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Y, System.Windows.Input.ModifierKeys.Control));

            ToggleDetailsCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.D, System.Windows.Input.ModifierKeys.Control));
            ToggleDetailsExtendedCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.D, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift));

            ShowMetricsCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.M, System.Windows.Input.ModifierKeys.Control));
            ShowReportCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.M, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift));

            CloseProjectCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Q, System.Windows.Input.ModifierKeys.Control));

            ToggleHelpCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F1, System.Windows.Input.ModifierKeys.Shift));
            ShowAboutCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F1));

            // Ctrl+C goes to ShowUpdatesCommand, whose executed branch copies from the active
            // table control.
            ShowUpdatesCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.C, System.Windows.Input.ModifierKeys.Control));

            CheckForUpdatesCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F7));
            ShowAboutBoxCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F8));
        }

        /// <summary>
        /// Before initialization the handler returns without setting CanExecute, leaving the
        /// event's default of false. That way nothing queries the workspace or detail host before
        /// the XAML tree exists.
        /// </summary>
        private void OnCommandCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }
            var widthFixed = this.GetDetailHost().IsWidthFixed();
            // The command is cast to RoutedCommand and identified by its name. Any name without a
            // branch here falls through to the final branch and is enabled.
            string cmd = ((System.Windows.Input.RoutedCommand)e.Command).Name;
            // This key is not declared among the fields here. It is enabled only while the current
            // project has unsaved changes, and OnCommandExecuted sends the same key to
            // SaveProject(false).
            if (cmd == ResourceLookup.Get(167684257))
            {
                e.CanExecute = this.GetCurrentProject() != null && this.GetCurrentProject().IsChanged;
            }
            else if (cmd == ResourceLookup.Get(167683494))
            {
                e.CanExecute = this.Workspace.HasUncalculatedActions();
            }
            else if (HelperUtil.IsOneOf(cmd, ResourceLookup.Get(167683484), ResourceLookup.Get(167683559), ResourceLookup.Get(167683523)))
            {
                e.CanExecute = this.HasModelObjects();
            }
            else if (cmd == ResourceLookup.Get(167683389))
            {
                e.CanExecute = this.CanExportProject();
            }
            else if (cmd == ResourceLookup.Get(167683468))
            {
                e.CanExecute = this.Workspace.CanRunActiveAction();
            }
            else if (cmd == ResourceLookup.Get(167641550))
            {
                e.CanExecute = ChangeNotifier.CanUndo();
            }
            else if (cmd == ResourceLookup.Get(167641403))
            {
                e.CanExecute = ChangeNotifier.CanRedo();
            }
            else if (cmd == ResourceLookup.Get(167766807))
            {
                e.CanExecute = this.Workspace.CanCopySelection();
            }
            else if (cmd == ResourceLookup.Get(167736912))
            {
                // Title editing is also disabled while the detail host keeps its width fixed.
                e.CanExecute = this.Workspace.CanEditTitle() && !widthFixed;
            }
            else if (cmd == ResourceLookup.Get(167644522))
            {
                e.CanExecute = this.Workspace.CanStartTitleEdit();
            }
            else if (cmd == ResourceLookup.Get(167643381))
            {
                e.CanExecute = this.Workspace.CanMoveObjectToGroup();
            }
            else if (HelperUtil.IsOneOf(cmd, ResourceLookup.Get(167684746), ResourceLookup.Get(167684857)))
            {
                // Both sandbox commands share one test, which needs an active action whose output
                // is valid.
                e.CanExecute = this.Workspace.GetActiveAction() != null && this.Workspace.GetActiveAction().IsOutputValid;
            }
            else if (cmd == ResourceLookup.Get(167684789))
            {
                e.CanExecute = this.Workspace.CanRecalculateActions();
            }
            else if (cmd == ResourceLookup.Get(167684763))
            {
                e.CanExecute = this.Workspace.CanFitActiveColumns();
            }
            else if (cmd == ResourceLookup.Get(167684667))
            {
                e.CanExecute = this.Workspace.CanShowSheet();
            }
            else if (cmd == ResourceLookup.Get(167684651))
            {
                e.CanExecute = this.Workspace.CanCutActions();
            }
            else if (cmd == ResourceLookup.Get(167684639))
            {
                e.CanExecute = this.Workspace.CanMoveActionsUp();
            }
            else if (cmd == ResourceLookup.Get(167684609))
            {
                e.CanExecute = this.Workspace.CanMoveActionsDown();
            }
            else if (cmd == ResourceLookup.Get(167684714))
            {
                e.CanExecute = this.Workspace.CanSplitTable();
            }
            else if (cmd == ResourceLookup.Get(167684703))
            {
                e.CanExecute = this.Workspace.CanMergeTable();
            }
            else if (cmd == ResourceLookup.Get(167684684))
            {
                e.CanExecute = this.Workspace.CanUndo();
            }
            else if (cmd == ResourceLookup.Get(167685042))
            {
                e.CanExecute = this.Workspace.CanRedo();
            }
            else if (cmd == ResourceLookup.Get(167685101))
            {
                e.CanExecute = this.Workspace.HasSelectedReportObject();
            }
            else if (cmd == ResourceLookup.Get(167685025))
            {
                e.CanExecute = this.Workspace.IsInEditMode();
            }
            else if (cmd == ResourceLookup.Get(167684948))
            {
                e.CanExecute = this.Workspace.CanShowMetadata();
            }
            else
            {
                // Any command not listed above is enabled once the window is initialized.
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Runs up to three gates in order, and any of them can end the handler before dispatch.
        /// The first asks an action host to confirm before either save key. The second applies to
        /// publishing and to switching AutoRun on. The third applies detail content for every
        /// command not on an exclusion list. Only after that is the detail width unfixed and the
        /// command dispatched, followed by a requery and a status bar refresh.
        /// </summary>
        private void OnCommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            string cmd = ((System.Windows.Input.RoutedCommand)e.Command).Name;
            // Confirm actions that are potentially destructive or need confirmation for correct processing
            if (HelperUtil.IsOneOf(cmd, ResourceLookup.Get(167684257), ResourceLookup.Get(167684254)))
            {
                if (this.GetDetailHost().IsActionHost() && !this.GetDetailHost().GetActionHost().ConfirmApply(false, false, this.GetSelectedModule().AutoRun))
                {
                    return;
                }
            }
            // Applies to publish, forced publish, and ToggleAutoRun while AutoRun is still off,
            // which means it is about to be switched on.
            if (HelperUtil.IsOneOf(cmd, ResourceLookup.Get(167683494), ResourceLookup.Get(167683484)) || (cmd == ResourceLookup.Get(167683508) && !this.GetSelectedModule().AutoRun))
            {
                if (this.GetDetailHost().IsActionHost() && !this.GetDetailHost().GetActionHost().ConfirmApply(true, false, false))
                {
                    return;
                }
                // If the detail host reports fallback readiness but its content isn't ready, the
                // command is dropped without a message.
                if (this.GetDetailHost().IsFallbackReady() && !this.GetDetailHost().IsContentReady())
                {
                    return;
                }
            }
            // Commands on this list skip the ApplyContentState gate: close, both undo/redo pairs,
            // title edit, cut, fit columns, auto-run toggle, help, about and statistics. They
            // either don't leave the current content or, like close, check it themselves.
            if (!HelperUtil.IsOneOf(
                cmd,
                ResourceLookup.Get(167684879),
                ResourceLookup.Get(167641550),
                ResourceLookup.Get(167641403),
                ResourceLookup.Get(167736912),
                ResourceLookup.Get(167684651),
                ResourceLookup.Get(167684684),
                ResourceLookup.Get(167685042),
                ResourceLookup.Get(167684763),
                ResourceLookup.Get(167683508),
                ResourceLookup.Get(167684977),
                ResourceLookup.Get(167684868),
                ResourceLookup.Get(167757015))
                )
            {
                // For this subset, ApplyContentState is told to warn. Every other gated command
                // applies the content without a warning.
                bool shouldWarn = HelperUtil.IsOneOf(cmd,
                    ResourceLookup.Get(167683559),
                    ResourceLookup.Get(167684280),
                    ResourceLookup.Get(167683580),
                    ResourceLookup.Get(167683523),
                    ResourceLookup.Get(167759650),
                    ResourceLookup.Get(167684966)
                );
                bool? saveIsCancelled = this.GetDetailHost().ApplyContentState(shouldWarn);
                if (!saveIsCancelled.GetValueOrDefault() && saveIsCancelled.HasValue)
                {
                    return;
                }
            }
            // Reached only after all gates pass, so a cancelled command leaves the fixed width as
            // it was.
            this.GetDetailHost().SetWidthFixed(false);

            // Dispatches by name. The keys for NewProject and OpenProjectDialog, like the save
            // keys, aren't among the declared fields. A name with no branch does nothing here but
            // still causes the requery below.
            if (cmd == ResourceLookup.Get(167684233))
            {
                this.NewProject(true);
            }
            else if (cmd == ResourceLookup.Get(167765194))
            {
                this.OpenProjectDialog();
            }
            else if (cmd == ResourceLookup.Get(167684257))
            {
                this.SaveProject(false);
            }
            else if (cmd == ResourceLookup.Get(167684254))
            {
                this.SaveProject(true);
            }
            else if (cmd == ResourceLookup.Get(167683508))
            {
                this.ToggleAutoRun();
            }
            else if (cmd == ResourceLookup.Get(167683494))
            {
                this.PublishSelectedModule(false);
            }
            else if (cmd == ResourceLookup.Get(167683484))
            {
                this.PublishSelectedModule(true);
            }
            else if (cmd == ResourceLookup.Get(167683468))
            {
                this.Workspace.RunActiveAction();
            }
            else if (cmd == ResourceLookup.Get(167683580))
            {
                ModuleRunner.RunSelected();
            }
            else if (cmd == ResourceLookup.Get(167684280))
            {
                UpdatesDialog.Open(null);
            }
            else if (cmd == ResourceLookup.Get(167683559))
            {
                this.BeginDocumentation();
            }
            else if (cmd == ResourceLookup.Get(167683523))
            {
                this.BeginReport();
            }
            else if (cmd == ResourceLookup.Get(167683389))
            {
                this.OpenInViewer();
            }
            else if (cmd == ResourceLookup.Get(167683374))
            {
                this.UpdateThumbnail();
            }
            else if (cmd == ResourceLookup.Get(167736912))
            {
                this.Workspace.EditActiveTitle();
            }
            else if (cmd == ResourceLookup.Get(167683330))
            {
                if (this.Workspace.IsReportMode())
                {
                    this.Workspace.GetActionEditor().DeriveTable(false, false);
                }
                else
                {
                    this.Workspace.DeriveTable(false, false);
                }
            }
            else if (cmd == ResourceLookup.Get(167683440))
            {
                if (this.Workspace.IsReportMode())
                {
                    this.Workspace.GetActionEditor().DeriveTable(true, true);
                }
                else
                {
                    this.Workspace.DeriveTable(true, true);
                }
            }
            else if (cmd == ResourceLookup.Get(167683420))
            {
                this.Workspace.AddTable(false);
            }
            else if (cmd == ResourceLookup.Get(167644522))
            {
                this.Workspace.StartTitleEdit();
            }
            else if (cmd == ResourceLookup.Get(167643381))
            {
                if (this.Workspace.IsReportMode())
                {
                    this.Workspace.GetActionEditor().MoveObjectToGroup();
                }
                else
                {
                    this.Workspace.MoveObjectToGroup();
                }
            }
            else if (cmd == ResourceLookup.Get(167683394))
            {
                if (this.Workspace.IsReportMode())
                {
                    this.Workspace.GetActionEditor().MoveObjectToNewGroup();
                }
                else
                {
                    this.Workspace.MoveObjectToNewGroup(true);
                }
            }
            else if (cmd == ResourceLookup.Get(167684789))
            {
                this.ShowColumnDialog();
            }
            else if (cmd == ResourceLookup.Get(167684763))
            {
                this.Workspace.GetActiveTableControl().FitColumns();
            }
            else if (cmd == ResourceLookup.Get(167684746))
            {
                this.Workspace.AddSandbox(null, false, false);
            }
            else if (cmd == ResourceLookup.Get(167684857))
            {
                this.Workspace.AddSandbox(null, true, true);
            }
            else if (cmd == ResourceLookup.Get(167683344))
            {
                this.ShowDataTab();
            }
            else if (cmd == ResourceLookup.Get(167684667))
            {
                this.Workspace.ApplyTableEdit(true);
            }
            else if (cmd == ResourceLookup.Get(167684651))
            {
                this.Workspace.CutActions();
            }
            else if (cmd == ResourceLookup.Get(167684639))
            {
                this.Workspace.MoveActionsUp();
            }
            else if (cmd == ResourceLookup.Get(167684609))
            {
                this.Workspace.MoveActionsDown();
            }
            else if (cmd == ResourceLookup.Get(167684714))
            {
                this.Workspace.SplitTable();
            }
            else if (cmd == ResourceLookup.Get(167684703))
            {
                this.Workspace.MergeTable();
            }
            else if (cmd == ResourceLookup.Get(167684838))
            {
                this.GetModuleBar().AddModule(true);
            }
            else if (cmd == ResourceLookup.Get(167684822))
            {
                this.GetModuleBar().RenameModule();
            }
            else if (cmd == ResourceLookup.Get(167641550))
            {
                this.RunPrimaryAction();
            }
            else if (cmd == ResourceLookup.Get(167641403))
            {
                this.RunSecondaryAction();
            }
            else if (cmd == ResourceLookup.Get(167684684))
            {
                this.Workspace.Undo();
            }
            else if (cmd == ResourceLookup.Get(167685042))
            {
                this.Workspace.Redo();
            }
            else if (cmd == ResourceLookup.Get(167685002))
            {
                this.Workspace.GetActionEditor().AddSandbox(null);
            }
            else if (cmd == ResourceLookup.Get(167685115))
            {
                this.GetDetailHost().ShowNullPane();
            }
            else if (cmd == ResourceLookup.Get(167685101))
            {
                this.Workspace.DeleteSelectedReportObject();
            }
            else if (cmd == ResourceLookup.Get(167685076))
            {
                this.Workspace.TogglePageBorders();
            }
            else if (cmd == ResourceLookup.Get(167684922))
            {
                this.Workspace.EditPageSetup();
            }
            else if (cmd == ResourceLookup.Get(167684906))
            {
                StructureViewer.Open(this.Workspace);
            }
            else if (cmd == ResourceLookup.Get(167766807))
            {
                this.Workspace.GetActiveTableControl().Copy();
            }
            else if (cmd == ResourceLookup.Get(167684888))
            {
                ExtensionHost.Open();
            }
            else if (cmd == ResourceLookup.Get(167684879))
            {
                this.Close();
            }
            else if (cmd == ResourceLookup.Get(167684868))
            {
                CommandContext.ShowHelp();
            }
            else if (cmd == ResourceLookup.Get(167684977))
            {
                CommandContext.ToggleHelp();
            }
            else if (cmd == ResourceLookup.Get(167757015))
            {
                this.ShowStatistics();
            }
            else if (cmd == ResourceLookup.Get(167684966))
            {
                this.ShowUpdates();
            }
            else if (cmd == ResourceLookup.Get(167759650))
            {
                this.PrintProject();
            }
            else if (cmd == ResourceLookup.Get(167685025))
            {
                this.Workspace.SetEditMode(false);
            }
            else if (cmd == ResourceLookup.Get(167684948))
            {
                this.Workspace.ShowMetadata();
            }
            else if (cmd == ResourceLookup.Get(167714677))
            {
                MenuHelper.Show();
            }
            // Asks WPF to re-run CanExecute, since the dispatched command may have changed what is
            // possible. The status bar then refreshes without recounting actions or errors.
            CommandManager.InvalidateRequerySuggested();
            this.RefreshStatusBar(false);
        }

        /// <summary>
        /// Chooses the mode icon from the selected module's AutoRun flag. In the report view, it
        /// sets the switch button's text and image from whether the selected report object is a
        /// ReportModelObject. It then moves the Delete key between the two delete commands and
        /// shows the license banner.
        /// </summary>
        public void RefreshViewState()
        {
            if (this.GetSelectedModule() != null)
            {
                this.ModeIcon.Image = CommandContext.GetImage(this.GetSelectedModule().AutoRun ? ResourceLookup.Get(167684341) : ResourceLookup.Get(167684231));
            }
            if (this.Workspace.IsReportShown())
            {
                var reportActive = this.Workspace.GetSelectedReportObject() is Morph.CSContracts.Reporting.ReportModelObject;
                this.SwitchButton.Text = reportActive ? ResourceLookup.Get(167684298) : ResourceLookup.Get(167684324);
                this.SwitchButton.Image = CommandContext.GetImage(reportActive ? ResourceLookup.Get(167684135) : ResourceLookup.Get(167684154));
                // remove delete gesture
                if (DeleteCommand.InputGestures.Count == 1)
                {
                    DeleteCommand.InputGestures.RemoveAt(0);
                }
                // add DeleteReport gesture
                if (DeleteSelectionCommand.InputGestures.Count == 0)
                {
                    DeleteSelectionCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Delete));
                }
            }
            else
            {
                // remove DeleteReport gesture
                if (DeleteSelectionCommand.InputGestures.Count == 1)
                {
                    DeleteSelectionCommand.InputGestures.RemoveAt(0);
                }
                // add delete gesture
                if (DeleteCommand.InputGestures.Count == 0)
                {
                    DeleteCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Delete));
                }
            }
            // The banner is shown when the license mode is not Lease and the current order is
            // expiring or a trial. For example, a trial in Lease mode hides it.
            WpfUtil.SetVisibility(!(CommandContext.GetSettings().LicenseMode == LicenseMode.Lease) && (OrderContext.GetCurrent().IsExpiring() || OrderContext.GetCurrent().IsTrial()), this.LicenseBanner);
        }

        /// <summary>
        /// Does nothing if report mode is already on. Selecting ActionTab also passes through
        /// OnTabChanging. Column dialogs stay disabled while the actions view is shown.
        /// </summary>
        public void ShowActionsView()
        {
            if (this.Workspace.IsReportMode())
            {
                return;
            }

            this.MainTabs.SelectedItem = this.ActionTab;
            this.Workspace.SetReportMode(true);
            RefreshViewState();
            this.RefreshStatusBar(false);
            this.GetDetailHost().Refresh();
            ColumnDialogs.Disable();
        }

        /// <summary>
        /// Does nothing if report mode is already off. It returns to HomeTab and re-enables column
        /// dialogs.
        /// </summary>
        public void HideActionsView()
        {
            if (!this.Workspace.IsReportMode())
            {
                return;
            }

            this.Workspace.SetReportMode(false);
            this.MainTabs.SelectedItem = this.HomeTab;
            RefreshViewState();
            this.RefreshStatusBar(false);
            this.GetDetailHost().Refresh();
            ColumnDialogs.Enable();
        }

        /// <summary>
        /// Does nothing if the report is already shown. It selects ResultsTab and disables column
        /// dialogs, mirroring ShowActionsView.
        /// </summary>
        public void ShowResultsView()
        {
            if (this.Workspace.IsReportShown())
            {
                return;
            }

            this.MainTabs.SelectedItem = this.ResultsTab;
            this.Workspace.SetReportShown(true);
            RefreshViewState();
            this.RefreshStatusBar(false);
            this.GetDetailHost().Refresh();
            ColumnDialogs.Disable();
        }

        /// <summary>
        /// Does nothing if the report isn't shown. It returns to HomeTab and re-enables column
        /// dialogs.
        /// </summary>
        public void HideResultsView()
        {
            if (!this.Workspace.IsReportShown())
            {
                return;
            }

            this.Workspace.SetReportShown(false);
            this.MainTabs.SelectedItem = this.HomeTab;
            RefreshViewState();
            this.RefreshStatusBar(false);
            this.GetDetailHost().Refresh();
            ColumnDialogs.Enable();
        }

        /// <summary>
        /// Hides every regular tab and shows ExplorerTab alone. The sidebar accents and the three
        /// view toggles appear only while the workspace is editing a WorkspaceTableControl.
        /// </summary>
        public void ShowExplorerTab()
        {
            WpfUtil.SetVisibility(false, this.EditorTab, this.HomeTab, this.ReportTab, this.ModelTab, this.ActionTab, this.ResultsTab);
            WpfUtil.SetVisibility(true, this.ExplorerTab);
            this.MainTabs.SelectedItem = this.ExplorerTab;
            WpfUtil.SetVisibility(this.Workspace.GetEditingObject() is Morph.Controls.Workspace.WorkspaceTableControl, this.SidebarAccentTop, this.SidebarAccentBottom, this.SidebarAccentSide, this.ExplorerIcon, this.ModelViewToggle, this.ActionViewToggle, this.DataViewToggle, this.SidebarIconTop, this.SidebarIconBottom);
        }

        /// <summary>
        /// Restores the regular tabs and hides ExplorerTab. Unchecking a toggle that was on fires
        /// its Unchecked handler, which schedules CloseSettingsPanelDelayed.
        /// </summary>
        public void ShowHomeTab()
        {
            WpfUtil.SetVisibility(true, this.EditorTab, this.HomeTab, this.ReportTab, this.ModelTab, this.ActionTab, this.ResultsTab);
            WpfUtil.SetVisibility(false, this.ExplorerTab);
            this.MainTabs.SelectedItem = this.HomeTab;
            this.ModelViewToggle.IsChecked = false;
            this.ActionViewToggle.IsChecked = false;
            this.DataViewToggle.IsChecked = false;
        }

        /// <summary>
        /// Acts only when one of the chart, table or metadata panels is open. The wait runs on a
        /// pool thread so the UI thread isn't blocked, and the close itself is marshalled back
        /// through Dispatcher.Invoke.
        /// </summary>
        private void CloseSettingsPanelDelayed()
        {
            if (this.Workspace.IsChartSettingsShown() || this.Workspace.IsTableSettingsShown() || this.Workspace.IsMetadataShown())
            {
                ThreadPool.QueueUserWorkItem(delegate(object state)
                {
                    Thread.Sleep(100);
                    this.Dispatcher.Invoke(new System.Action(delegate()
                    {
                        // If any toggle is checked again within the 100 ms, the panel is left
                        // open. For example, moving from the model toggle to the action toggle
                        // fires Unchecked and then Checked, and the check here sees
                        // ActionViewToggle set.
                        if (this.ModelViewToggle.IsChecked.Value || this.ActionViewToggle.IsChecked.Value || this.DataViewToggle.IsChecked.Value)
                        {
                            return;
                        }

                        this.Workspace.ClosePanel();
                        this.SyncViewToggles();
                    }));
                });
            }
        }

        /// <summary>
        /// Each Checked handler opens its panel and then syncs all three toggles, so the others
        /// reflect which panel the workspace now shows.
        /// </summary>
        private void OnModelViewChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Workspace.ShowChartSettings();
            this.SyncViewToggles();
        }

        private void OnModelViewUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseSettingsPanelDelayed();
        }

        private void OnActionViewChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Workspace.ShowTableSettings();
            this.SyncViewToggles();
        }

        private void OnActionViewUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseSettingsPanelDelayed();
        }

        private void OnDataViewChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Workspace.ShowMetadataPanel();
            this.SyncViewToggles();
        }

        private void OnDataViewUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseSettingsPanelDelayed();
        }

        /// <summary>
        /// The handlers are detached while IsChecked is written so the sync doesn't trigger opening
        /// or delayed closing. Removing before adding keeps subscriptions from piling up over
        /// repeated calls.
        /// </summary>
        public void SyncViewToggles()
        {
            this.ModelViewToggle.Checked -= OnModelViewChecked;
            this.ModelViewToggle.Unchecked -= OnModelViewUnchecked;
            this.ActionViewToggle.Checked -= OnActionViewChecked;
            this.ActionViewToggle.Unchecked -= OnActionViewUnchecked;
            this.DataViewToggle.Checked -= OnDataViewChecked;
            this.DataViewToggle.Unchecked -= OnDataViewUnchecked;
            this.ModelViewToggle.IsChecked = this.Workspace.IsChartSettingsShown();
            this.ActionViewToggle.IsChecked = this.Workspace.IsTableSettingsShown();
            this.DataViewToggle.IsChecked = this.Workspace.IsMetadataShown();
            this.ModelViewToggle.Checked += OnModelViewChecked;
            this.ModelViewToggle.Unchecked += OnModelViewUnchecked;
            this.ActionViewToggle.Checked += OnActionViewChecked;
            this.ActionViewToggle.Unchecked += OnActionViewUnchecked;
            this.DataViewToggle.Checked += OnDataViewChecked;
            this.DataViewToggle.Unchecked += OnDataViewUnchecked;
        }

        /// <summary>
        /// Passes the drop position on, so a dropped action file is added at the drop location.
        /// This goes through OpenFileAsync without replacing the current project.
        /// </summary>
        private void OnFileDropped(object sender, FileDropEventArgs e)
        {
            OpenProjectAtLocation(e.GetPath(), e.Location);
        }

        /// <summary>
        /// Refreshes without a recount, so the action and error counts keep their stored values.
        /// </summary>
        private void OnWorkspaceChanged(object sender, System.EventArgs e)
        {
            this.RefreshStatusBar(false);
            RefreshViewState();
            ColumnDialogs.Update();
        }

        private void OnPopupOpened(object sender, System.EventArgs e)
        {
            ColumnDialogs.Disable();
        }

        private void OnPopupClosed(object sender, System.EventArgs e)
        {
            // Column dialogs come back only if neither EditorTab nor ResultsTab is selected when
            // the popup closes.
            if (!HelperUtil.IsOneOf(this.MainTabs.SelectedItem, this.EditorTab, this.ResultsTab))
            {
                ColumnDialogs.Enable();
            }
        }

        /// <summary>
        /// Does nothing until the tab containers have been generated. After that, a refused
        /// ApplyContentState cancels the change and restores the previous selection and focus.
        /// Otherwise the editor is expanded for EditorTab and collapsed for other tabs. The
        /// report-shown and report-mode flags follow ResultsTab and ActionTab, and column dialogs
        /// are disabled in those views or with the editor expanded.
        /// </summary>
        private void OnTabChanging(object sender, CurrentChangingEventArgs e)
        {
            if (this.MainTabs.ItemContainerGenerator.Status !=
                System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            TabItem currentItem = (TabItem)this.MainTabs.SelectedItem;
            bool oldReportActive, oldWorkflowActive;
            // A false result cancels the change, resets SelectedItem to the view's current item,
            // refreshes Items and refocuses the tab strip.
            bool? applied = this.GetDetailHost().ApplyContentState(true);
            if (!applied.GetValueOrDefault() && applied.HasValue)
            {
                e.Cancel = true;
                this.MainTabs.SelectedItem = this.MainTabs.Items.CurrentItem;
                this.MainTabs.Items.Refresh();
                WpfUtil.FocusSelectedItem(this.MainTabs);
                return;
            }

            this.MainTabs.SelectedItem = currentItem;
            ((TabItem)this.MainTabs.SelectedItem).Focus();
            if (currentItem == this.EditorTab)
            {
                this.ExpandEditor();
            }
            else
            {
                this.CollapseEditor(false);
            }

            oldReportActive = this.Workspace.IsReportShown();
            this.Workspace.SetReportShown(currentItem == this.ResultsTab);
            oldWorkflowActive = this.Workspace.IsReportMode();
            this.Workspace.SetReportMode(currentItem == this.ActionTab);

            RefreshViewState();
            // Status bar and detail host are refreshed only when a flag flipped and a project
            // exists. For example, going from ResultsTab to HomeTab flips report-shown from true
            // to false and triggers both refreshes.
            if (((this.Workspace.IsReportShown() != oldReportActive) || (this.Workspace.IsReportMode() != oldWorkflowActive)) && this.GetCurrentProject() != null)
            {
                this.RefreshStatusBar(false);
                this.GetDetailHost().Refresh();
            }
            if (this.Workspace.IsReportShown() || this.Workspace.IsReportMode() || this.IsEditorExpanded())
            {
                ColumnDialogs.Disable();
            }
            else
            {
                ColumnDialogs.Enable();
            }
        }

        /// <summary>
        /// Leaves edit mode before switching tabs, then activates DataPanel on HomeTab.
        /// </summary>
        private void ShowDataTab()
        {
            this.Workspace.SetEditMode(false);
            this.MainTabs.SelectedItem = this.HomeTab;
            this.DataPanel.Activate();
        }

        #endregion

        #region Public&Protected Methods

        public Morph.CSContracts.Project GetCurrentProject()
        {
            return this.currentProject;
        }

        /// <summary>
        /// The module bar is updated together with the field, so the two can't disagree.
        /// </summary>
        public void SetCurrentProject(Morph.CSContracts.Project project)
        {
            this.currentProject = project;
            GetModuleBar().SetProject(this.currentProject);
        }

        /// <summary>
        /// Returns null when no project is loaded.
        /// </summary>
        public Module GetSelectedModule()
        {
            return this.currentProject?.SelectedModule;
        }

        /// <summary>
        /// Does nothing with no project or when the module is already selected. Otherwise it sets
        /// the module on the project and on the module bar.
        /// </summary>
        public void SetSelectedModule(Morph.CSContracts.Module module)
        {
            if ((this.currentProject != null) && (this.currentProject.SelectedModule != module))
            {
                this.currentProject.SelectedModule = module;
                this.GetModuleBar().SelectModule(module);
            }
        }

        /// <summary>
        /// A cancelled save prompt leaves everything unchanged. Otherwise the action is logged, the
        /// old module's auto-run is stopped if it was on, and a fresh project with the shared data
        /// types map replaces the current one. collapseEditor is passed on to the reset.
        /// </summary>
        public void NewProject(bool collapseEditor)
        {
            if (!this.ConfirmSaveChanges())
            {
                return;
            }

            HistoryRecorder.LogNewProject();

            if (this.GetSelectedModule() != null && this.GetSelectedModule().AutoRun)
            {
                AutoRunner.Stop();
            }
            Morph.CSContracts.Project project = new Morph.CSContracts.Project();
            project.DataTypesMap = CommandContext.GetDataTypesMap();
            SetCurrentProject(project);
            this.ResetAfterProjectLoad(collapseEditor);
        }

        /// <summary>
        /// Returns false when the save prompt is cancelled or the file dialog returns null.
        /// OpenProjectFile gets confirmSave false because the prompt already ran here.
        /// </summary>
        public bool OpenProjectDialog()
        {
            if (!this.ConfirmSaveChanges())
            {
                return false;
            }

            string path = FileDialogs.ShowOpen(ResourceLookup.Get(167684110), ResourceLookup.Get(167769053), ResourceLookup.Get(167769032), null, true, this);
            return path != null && this.OpenProjectFile(path, false);
        }

        /// <summary>
        /// Refuses to write an older project without consent, picks a path, saves, and then clears
        /// the changed flag and updates the recent list, title and detail host. Any exception is
        /// logged and shown, and false is returned, so callers such as ConfirmSaveChanges and
        /// BeginReport stop.
        /// </summary>
        public bool SaveProject(bool saveAs)
        {
            try
            {
                int existingVersion;
                // Runs only when OriginalVersion parses as an int. For example, a project read at
                // version 3 while ContractsUtil reports 4 asks VersionChecker first, and refusing
                // returns false before any dialog opens.
                if (int.TryParse(this.GetCurrentProject().OriginalVersion, out existingVersion))
                {
                    int projectVersion = int.Parse(ContractsUtil.GetProjectVersion());
                    if (existingVersion < projectVersion && !VersionChecker.ConfirmUpgrade(this.GetCurrentProject().AppVersion, WpfUtil.GetApplicationVersionString(), this))
                    {
                        return false;
                    }
                }
                
                string path = null;
                // A plain save reuses FilePath when one is set. Save As, or a project with no
                // path, opens the save dialog seeded with the current path.
                if (!saveAs && !string.IsNullOrEmpty(this.GetCurrentProject().FilePath))
                {
                    path = this.GetCurrentProject().FilePath;
                }
                else
                {
                    path = FileDialogs.ShowSave(ResourceLookup.Get(167684211), ResourceLookup.Get(167769053), ResourceLookup.Get(167769032), this.GetCurrentProject().FilePath, true, this);
                }
                if (path == null)
                {
                    return false;
                }

                HistoryRecorder.LogSaveProject(this.GetCurrentProject(), path, saveAs);
                // The wait cursor covers SaveFile and is cleared both here and in the catch block.
                Mouse.OverrideCursor = Cursors.Wait;
                this.GetCurrentProject().SaveFile(path);
                Mouse.OverrideCursor = null;
                // The changed flag is cleared only after SaveFile returns, so a failed write
                // leaves the project marked as changed.
                this.GetCurrentProject().IsChanged = false;
                CommandContext.GetRecentFiles().Add(path);
                this.UpdateWindowTitle();
                this.GetDetailHost().Refresh();
                return true;
            }
            catch (System.Exception ex)
            {
                Mouse.OverrideCursor = null;
                HistoryRecorder.LogError(ex, null);
                MessageService.ShowError(ResourceLookup.Get(167684197) + ex.Message, this);
                return false;
            }
        }

        /// <summary>
        /// With no project or no changes there is nothing to ask. Yes returns whether
        /// SaveProject(false) succeeded, No returns true to discard changes, and Cancel or a null
        /// answer returns false.
        /// </summary>
        private bool ConfirmSaveChanges()
        {
            if (this.GetCurrentProject() == null)
            {
                return true;
            }
            if (!this.GetCurrentProject().IsChanged)
            {
                return true;
            }

            bool? answer = MessageService.AskYesNoCancel(ResourceLookup.Get(167684526), this);
            bool r = true;
            if (answer.GetValueOrDefault() == r && answer.HasValue)
            {
                return this.SaveProject(false);
            }
            r = false;
            if (answer.GetValueOrDefault() == r && answer.HasValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops the old module's auto-run and reads the file into a new Project. The
        /// uncalculated-action count is computed for its StartModule before SetCurrentProject, so
        /// the status bar shows it at once. Read warnings are shown after the reset, when the wait
        /// cursor is already gone.
        /// </summary>
        public bool OpenProjectFile(string path, bool confirmSave)
        {
            try
            {
                if (confirmSave && !this.ConfirmSaveChanges())
                {
                    return false;
                }
                if (this.GetSelectedModule() != null && this.GetSelectedModule().AutoRun)
                {
                    AutoRunner.Stop();
                }
                Mouse.OverrideCursor = Cursors.Wait;
                HistoryRecorder.LogOpenProject(path);
                Morph.CSContracts.Project project = new Morph.CSContracts.Project();
                List<string> warnings = project.ReadFile(path, true);
                project.DataTypesMap = CommandContext.GetDataTypesMap();
                project.UpdateUncalculatedActionCounter(project.StartModule);
                SetCurrentProject(project);
                CommandContext.GetRecentFiles().Add(path);
                this.ResetAfterProjectLoad(true);
                Mouse.OverrideCursor = null;
                if (!CollectionUtil.IsListNullOrEmpty(warnings))
                {
                    ContractsReader.ShowWarnings(warnings, this);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                Mouse.OverrideCursor = null;
                HistoryRecorder.LogError(ex, null);
                CommandContext.GetRecentFiles().Remove(path);
                MessageService.ShowError(ResourceLookup.Get(167768870) + ex.Message, this);
                SetCurrentProject(new Morph.CSContracts.Project { DataTypesMap = CommandContext.GetDataTypesMap() });
                ResetAfterProjectLoad(false);
                return false;
            }
        }

        /// <summary>
        /// Clears state tied to the old project: edit mode, action editor, ChangeNotifier undo
        /// history, column dialogs and the expression cache. It then rebuilds the title, view
        /// state, column bar binding, status bar and detail host. Clearing the undo history here
        /// keeps undo from reaching into the previous project.
        /// </summary>
        private void ResetAfterProjectLoad(bool collapseEditor)
        {
            this.Workspace.SetEditMode(false);
            this.Workspace.GetActionEditor().Reset();
            ChangeNotifier.Clear();
            ColumnDialogs.Reset();
            ExpressionCache.Clear();
            this.UpdateWindowTitle();
            this.RefreshViewState();
            this.Workspace.ColumnBar.Bind(this.Workspace.GetActiveTableControl());
            this.RefreshStatusBar(false);
            this.GetDetailHost().SetWidthFixed(false);
            this.GetDetailHost().Refresh();
            // The action editor is refreshed only while report mode is on.
            if (this.Workspace.IsReportMode())
            {
                this.Workspace.GetActionEditor().Refresh();
            }
            if (collapseEditor)
            {
                this.CollapseEditor(true);
            }
        }

        /// <summary>
        /// Passes OpenRecentProject to BackgroundRunner.Run.
        /// </summary>
        public void BeginOpenProject()
        {
            BackgroundRunner.Run(new System.Action(this.OpenRecentProject), true, null);
        }

        /// <summary>
        /// Selects the module found by key and applies the given input parameters. An unknown key
        /// shows an error naming it in double quotes.
        /// </summary>
        public void OpenModuleByKey(string key, Morph.CSContracts.InputState.InputState inputState)
        {
            Module module = this.GetCurrentProject().Modules.FindByKey(key);
            if (module != null)
            {
                this.GetModuleBar().SelectModule(module);
                if (inputState != null)
                {
                    this.ApplyInputParameters(module, inputState.Parameters);
                }
            }
            else
            {
                MessageService.ShowError(ResourceLookup.Get(167684577) + StringUtil.InDoubleQuotes(key), this);
            }
        }

        /// <summary>
        /// Logs the path and opens it without replacing the current project, keeping the drop
        /// location.
        /// </summary>
        public void OpenProjectAtLocation(string path, Point? location)
        {
            HistoryRecorder.LogFileOpened(path);
            OpenFileAsync(path, false, location, null);
        }

        /// <summary>
        /// A restart that carries a project path collapses the editor and opens that file as a
        /// replacement, with RestoreInputState run once it loads. Any other start creates an empty
        /// project.
        /// </summary>
        private void OpenStartupProject()
        {
            if (CommandContext.GetStartupArgs().IsRestart() && !string.IsNullOrEmpty(CommandContext.GetStartupArgs().GetProjectPath()))
            {
                this.CollapseEditor(true);
                this.OpenFileAsync(CommandContext.GetStartupArgs().GetProjectPath(), true, null, this.RestoreInputState);
            }
            else
            {
                this.NewProject(false);
            }
        }

        /// <summary>
        /// Reads the saved input state and selects its module, or StartModule when no module name
        /// is stored. If names are stored, it also restores the active model object and action,
        /// then applies the parameters. The temp file is deleted only when all of this succeeds,
        /// because an exception skips straight to the error message.
        /// </summary>
        private void RestoreInputState()
        {
            if (!string.IsNullOrEmpty(CommandContext.GetStartupArgs().GetInputStatePath()))
            {
                try
                {
                    Morph.CSContracts.InputState.InputState inputState = new Morph.CSContracts.InputState.InputState();
                    inputState.ReadFile(CommandContext.GetStartupArgs().GetInputStatePath());
                    Module module = this.GetCurrentProject().StartModule;
                    if (!string.IsNullOrEmpty(inputState.ModuleName))
                    {
                        module = this.GetCurrentProject().Modules.FindByKey(inputState.ModuleName);
                        this.GetModuleBar().SelectModule(module);
                        if (!string.IsNullOrEmpty(inputState.ModelObjectName))
                        {
                            ModelObject modelObject = module.ModelObjects.FindByKey(inputState.ModelObjectName);
                            this.Workspace.SetActiveModelObject(modelObject);
                            // An ActionPosition of -1 means no action is stored. The inclusive
                            // range check skips out-of-range positions: with 3 actions, positions
                            // 0 to 2 are selected and position 3 is ignored.
                            if (inputState.ActionPosition > -1)
                            {
                                var table = (modelObject as Morph.CSContracts.Table);
                                if (table != null && NumberUtil.IsBetween(inputState.ActionPosition, 0, table.Actions.Count - 1, true, true))
                                {
                                    this.Workspace.SelectActiveAction(table.Actions[inputState.ActionPosition], true);
                                }
                            }
                        }
                    }
                    else
                    {
                        GetModuleBar().SelectModule(module);
                    }
                    ApplyInputParameters(module, inputState.Parameters);
                    FileSystemUtil.DeleteTempFileIfExists(CommandContext.GetStartupArgs().GetInputStatePath(), true);
                }
                catch (System.Exception ex)
                {
                    HistoryRecorder.LogError(ex, null);
                    MessageService.ShowError(ResourceLookup.Get(167684552) + ex.Message, this);
                }
            }
        }

        /// <summary>
        /// Works on a clone of the module's parameters, so nothing reaches the module unless every
        /// input is valid and InputBinder confirms. Empty input does nothing, not even the detail
        /// refresh.
        /// </summary>
        private void ApplyInputParameters(Module module, Morph.CSContracts.InputState.InputParameterCollection inputParameters)
        {
            if (inputParameters.Any())
            {
                Morph.CSContracts.Parameters.ParameterBase parameter;
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                var clonedGlobalParameters = module.Parameters.Clone();
                List<ParameterChange> mergeList = new List<ParameterChange>();
                foreach (var inputParameter in inputParameters)
                {
                    // An unknown name, a calculated parameter, a null Result or a failing
                    // Deconstruct each add one line to the message. Any line at all blocks
                    // applying.
                    parameter = clonedGlobalParameters.FindByName(inputParameter.Name);
                    if (parameter == null)
                    {
                        stringBuilder.AppendLine(ResourceLookup.Get(167684368) + ContractsUtil.ParameterName(inputParameter.Name));
                        continue;
                    }
                    if (parameter.IsCalculated)
                    {
                        stringBuilder.AppendLine(ResourceLookup.Get(167684471) + ContractsUtil.ParameterName(inputParameter.Name));
                        continue;
                    }
                    if (inputParameter.Result != null)
                    {
                        var oldValue = parameter.Value;
                        try
                        {
                            parameter.Deconstruct(inputParameter.Result);
                        }
                        catch (System.Exception ex)
                        {
                            stringBuilder.AppendLine(ex.Message);
                        }
                        // The change is recorded even when Deconstruct threw, but the message line
                        // from that exception already prevents the merge.
                        mergeList.Add(new ParameterChange(parameter.Name, oldValue, parameter.Value));
                    }
                    else
                    {
                        stringBuilder.AppendLine(inputParameter.Name + ResourceLookup.Get(167685807));
                    }
                }
                // For example, two inputs where one names an unknown parameter produce a one-line
                // message, and the error is shown with nothing applied. The detail content is
                // refreshed either way.
                string validateMessage = stringBuilder.ToString();
                if (!string.IsNullOrEmpty(validateMessage))
                {
                    MessageService.ShowError(ResourceLookup.Get(167685767) + validateMessage, this);
                }
                else if (InputBinder.Confirm(mergeList, module, this))
                {
                    ModuleRunner.ApplyParameters(module, clonedGlobalParameters);
                }
                this.GetDetailHost().RefreshContent();
            }
        }

        /// <summary>
        /// Chooses a handler by lowercased extension: the project extension opens a project, a
        /// second extension goes to FileOpener, and anything else is loaded as an action.
        /// replaceCurrent starts from a fresh project instead of adding to the current one.
        /// completed runs only after a successful project open.
        /// </summary>
        public async void OpenFileAsync(string path, bool replaceCurrent, Point? location, Action completed)
        {
            string extension = Path.GetExtension(path).ToLower();
            if (extension == ResourceLookup.Get(167769053))
            {
                // When not replacing, the save prompt runs here. If the open then fails while
                // replacing, a new project is created as a fallback.
                if (!replaceCurrent && !this.ConfirmSaveChanges())
                {
                    return;
                }
                if (!this.OpenProjectFile(path, false))
                {
                    if (replaceCurrent)
                    {
                        this.NewProject(true);
                    }
                }
                else if (completed != null)
                {
                    completed();
                }
            }
            else if (extension == ResourceLookup.Get(167677779))
            {
                if (replaceCurrent)
                {
                    this.NewProject(true);
                }
                // The task runs on the UI synchronization context, so FileOpener still runs on the
                // UI thread. Because it is queued, the await first returns control to the caller.
                await Task.Factory.StartNew(() =>
                {
                    FileOpener.Open(path, this);
                }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                if (replaceCurrent)
                {
                    this.NewProject(true);
                }
                // The actions view is hidden before loading, so the loaded action is added outside
                // report mode.
                this.HideActionsView();
                Morph.CSContracts.Actions.ActionBase action = await Task.Factory.StartNew(() =>
                {
                    return ActionLoader.Load(path, this.GetCurrentProject(), this.GetSelectedModule());
                }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                // A null action is ignored. A loaded one is flagged as edited and added at the
                // given location with the file name.
                if (action != null)
                {
                    action.IsEdited = true;
                    this.Workspace.AddAction(action, location, System.IO.Path.GetFileName(path), false, replaceCurrent);
                }
            }
        }

        /// <summary>
        /// Combines the file name, or the untitled placeholder that RefreshStatusBar also uses,
        /// with a separator and the product name. The order context's suffix follows, with its
        /// separator added only when the suffix isn't empty. With no project, the title is just the
        /// product name and suffix.
        /// </summary>
        public void UpdateWindowTitle()
        {
            string text = string.Empty;
            if (this.GetCurrentProject() != null)
            {
                text = ((!string.IsNullOrEmpty(this.GetCurrentProject().FileName)) ? this.GetCurrentProject().FileName : ResourceLookup.Get(167685846)) + ResourceLookup.Get(167741921);
            }
            string text2 = OrderContext.GetCurrent().GetTitleSuffix();
            this.Title = text + WpfUtil.GetApplicationProductName() + ((!string.IsNullOrEmpty(text2)) ? ResourceLookup.Get(167718423) : string.Empty) + text2;
        }

        private void ToggleAutoRun()
        {
            // The AutoRun flag belongs to the module, so flipping it marks the project changed.
            // The runner is then started or stopped to match the new value.
            this.GetSelectedModule().AutoRun = !this.GetSelectedModule().AutoRun;
            this.GetCurrentProject().IsChanged = true;
            this.RefreshViewState();
            if (this.GetSelectedModule().AutoRun)
            {
                AutoRunner.Start();
            }
            else
            {
                AutoRunner.Stop();
            }
        }

        /// <summary>
        /// Logs the module's display name and the force flag, then passes both to AutoRunner.Run.
        /// </summary>
        public void PublishSelectedModule(bool force)
        {
            HistoryRecorder.LogPublish(this.GetSelectedModule().DisplayName, force);
            AutoRunner.Run(this.GetSelectedModule(), force);
        }

        /// <summary>
        /// Passes GenerateDocumentation to BackgroundRunner.Run.
        /// </summary>
        private void BeginDocumentation()
        {
            BackgroundRunner.Run(new System.Action(this.GenerateDocumentation), true, null);
        }

        /// <summary>
        /// The clone is taken before the dialog runs, so the comparison uses the pre-edit state. A
        /// null result or an equal thumbnail does nothing. Otherwise an undo record holding the new
        /// and previous models is pushed, the model replaced and the image re-rendered. Errors go
        /// to CommandContext.ReportError.
        /// </summary>
        public void UpdateThumbnail()
        {
            try
            {
                Morph.CSContracts.Thumbnails.Thumbnail previousThumbnailModel = this.GetCurrentProject().ThumbnailModel.Clone();
                Morph.CSContracts.Thumbnails.Thumbnail thumbnailModel = ThumbnailDialog.Edit(this.GetCurrentProject().ThumbnailModel, this);
                if (thumbnailModel != null && !previousThumbnailModel.Equals(thumbnailModel))
                {
                    HistoryRecorder.LogThumbnailChanged();
                    ChangeNotifier.Push(new ThumbnailChange(thumbnailModel, previousThumbnailModel));
                    this.GetCurrentProject().ThumbnailModel = thumbnailModel;
                    this.GetCurrentProject().Thumbnail = ThumbnailRenderer.Render(thumbnailModel);
                }
            }
            catch (System.Exception ex)
            {
                CommandContext.ReportError(ex, ResourceLookup.Get(167685831));
            }
        }

        private bool HasModelObjects()
        {
            return this.GetCurrentProject() != null && this.GetCurrentProject().HasModelObjects;
        }

        /// <summary>
        /// Uses the same test as HasModelObjects: a loaded project that has model objects.
        /// </summary>
        private bool CanExportProject()
        {
            return this.GetCurrentProject() != null
                && this.GetCurrentProject().HasModelObjects;
        }

        /// <summary>
        /// A report needs a saved, unchanged file. The user is asked to save first, and declining
        /// or a failed save ends here. The launch itself runs through BackgroundRunner.
        /// </summary>
        private void BeginReport()
        {
            if (!this.HasModelObjects())
            {
                return;
            }
            if (String.IsNullOrEmpty(this.GetCurrentProject().FilePath) || this.GetCurrentProject().IsChanged)
            {
                if (!MessageService.Confirm(ResourceLookup.Get(167685674), this))
                {
                    return;
                }
                if (!SaveProject(false))
                {
                    return;
                }
            }
            BackgroundRunner.Run(new System.Action(this.LaunchReport), true, null);
        }

        /// <summary>
        /// Passes RunImportWizard to BackgroundRunner.Run.
        /// </summary>
        public void BeginImportDataset()
        {
            BackgroundRunner.Run(new System.Action(this.RunImportWizard), true, null);
        }

        /// <summary>
        /// Proceeds unless ApplyContentState returns false. A picked dataset becomes a new sandbox.
        /// The second CollapseEditor call does nothing if the editor is still collapsed.
        /// </summary>
        public void ImportDataset()
        {
            CollapseEditor(true);
            var saveIsCancelled = GetDetailHost().ApplyContentState(true);
            if (!(!saveIsCancelled.GetValueOrDefault() && saveIsCancelled.HasValue))
            {
                Morph.FSContracts.Dataset dataset = DatasetPicker.Pick(this);
                if (dataset != null)
                {
                    this.CollapseEditor(true);
                    this.Workspace.AddSandboxFromDataset(dataset);
                }
            }
        }

        /// <summary>
        /// Like BeginReport, it requires a saved, unchanged project. It then opens the active
        /// document's FilePath in ExternalViewer.
        /// </summary>
        private void OpenInViewer()
        {
            if (string.IsNullOrEmpty(this.GetCurrentProject().FilePath) || this.GetCurrentProject().IsChanged)
            {
                if (!MessageService.Confirm(ResourceLookup.Get(167685715), this))
                {
                    return;
                }
                if (!SaveProject(false))
                {
                    return;
                }
            }
            ExternalViewer.Open(CommandContext.GetActiveDocument().FilePath);
        }

        private void ShowStatistics()
        {
            HistoryRecorder.LogCommand(ResourceLookup.Get(167686020));
            CommandContext.GetUsageStatistics().ShowStatistics();
        }

        private void ShowUpdates()
        {
            UpdateChecker.Check(null);
        }

        private void PrintProject()
        {
            PrintService.Print(this);
        }

        /// <summary>
        /// warnings selects whether issues are listed as warnings or as errors for the selected
        /// module.
        /// </summary>
        private void ShowIssues(bool warnings)
        {
            ModelExporter.ShowIssues(this.GetSelectedModule(), warnings, true, this.GetCurrentProject(), CommandContext.GetDataDriver(), null);
        }

        private void ShowColumnDialog()
        {
            ColumnDialogs.Show(null);
        }

        /// <summary>
        /// Returns early with no project. It sets the trimmed path, module and storage status, then
        /// fills either the sheet layout or the report-object layout, and finally the action-count
        /// and error items. recount decides whether counts are recomputed or read from the project.
        /// </summary>
        public void RefreshStatusBar(bool recount)
        {
            if (this.GetCurrentProject() == null)
            {
                return;
            }
            string text = String.IsNullOrEmpty(this.GetCurrentProject().FilePath) ? ResourceLookup.Get(167685846) : this.GetCurrentProject().FilePath;
            // The path is trimmed to 20 px less than the label's MaxWidth. The full path becomes
            // the tooltip only when trimming changed the text.
            this.PathText.Text = WpfUtil.GetTrimmedPath(text, this.PathText.MaxWidth - 20.0, this.PathText.FontFamily, this.PathText.FontSize, this.PathText.Foreground);
            this.PathText.ToolTip = this.PathText.Text != text ? text : null;
            this.RefreshModuleStatus();
            this.RefreshStorageStatus();
            if (!this.Workspace.IsReportShown())
            {
                WpfUtil.SetVisibility(false, this.PositionItem, this.PositionSeparator, this.SizeItem, this.SizeSeparator);
                WpfUtil.SetVisibility(false, this.ObjectItem, this.ModuleSeparator);
                // The table item shows the module's action count and appears only when no table
                // control is active.
                WpfUtil.SetVisibility(this.Workspace.GetActiveTableControl() == null, this.TableItem, this.ObjectSeparator);
                // The row number item needs a current row, meaning a row index above -1.
                WpfUtil.SetVisibility(this.Workspace.GetActiveTableControl() != null && this.Workspace.GetActiveTableControl().DataGrid.GetCurrentRowIndex() > -1, this.RowNumberItem, this.RowSeparator);
                WpfUtil.SetVisibility(this.Workspace.GetActiveAction() != null && this.Workspace.GetActiveAction().IsFirstInputCalculated, this.InputOneItem, this.InputOneSeparator);
                // The second input item appears only for two-input actions whose second input is
                // calculated.
                WpfUtil.SetVisibility(this.Workspace.GetActiveAction() != null && this.Workspace.GetActiveAction().InputCount == 2 && this.Workspace.GetActiveAction().IsSecondInputCalculated, this.InputTwoItem, this.InputTwoSeparator);
                WpfUtil.SetVisibility(this.Workspace.GetActiveAction() != null && this.Workspace.GetActiveAction().IsOutputValid, this.OutputItem, this.OutputSeparator);
                WpfUtil.SetVisibility(this.Workspace.HasMetadataChanges() && this.Workspace.GetOverrideDataset() != null, this.CalculatedItem);
                if (this.Workspace.GetActiveTableControl() != null)
                {
                    this.SetRowNumberInfo();
                    this.ObjectNameText.Text = this.Workspace.GetActiveTableControl().Title;
                    if (this.Workspace.GetActiveAction() != null)
                    {
                        if (this.Workspace.GetActiveAction().IsFirstInputCalculated)
                        {
                            this.SetInputInfo(InputOneInfoText, InputOneIcon, ResourceLookup.Get(167686122), Workspace.GetActiveAction().FirstInput.Dataset.Width, Workspace.GetActiveAction().FirstInput.Dataset.Length);
                        }
                        if (this.Workspace.GetActiveAction().SecondInput != null && this.Workspace.GetActiveAction().IsSecondInputCalculated)
                        {
                            this.SetInputInfo(InputTwoInfoText, InputTwoIcon, ResourceLookup.Get(167686104), Workspace.GetActiveAction().SecondInput.Dataset.Width, Workspace.GetActiveAction().SecondInput.Dataset.Length);
                        }
                        this.SetOutputInfo(this.Workspace.GetActiveAction());
                        this.SetRowCountInfo();
                    }
                }
                else
                {
                    // Without an active table, the count comes from the selected module's Actions.
                    this.ActionCountText.Text = GetSelectedModule().Actions.Count.ToString();
                    WpfUtil.SetToolTip(ResourceLookup.Get(167686093) + this.ActionCountText.Text,
                        this.TableIcon,
                        this.ActionCountText);
                }
            }
            else
            {
                WpfUtil.SetVisibility(false, this.RowNumberItem, this.RowSeparator);
                WpfUtil.SetVisibility(false, this.TableItem, this.ObjectSeparator);
                WpfUtil.SetVisibility(false, this.InputOneItem, this.InputOneSeparator);
                WpfUtil.SetVisibility(false, this.InputTwoItem, this.InputTwoSeparator);
                WpfUtil.SetVisibility(false, this.OutputItem, this.OutputSeparator);
                // Position, size and object items appear only with a selected report object. Their
                // text is built from resource format strings using Left, Top, Width and Height.
                WpfUtil.SetVisibility(this.Workspace.GetSelectedReportObject() != null, this.PositionItem, this.PositionSeparator, this.SizeItem, this.SizeSeparator, this.ObjectItem, this.ModuleSeparator);
                if (this.Workspace.GetSelectedReportObject() != null)
                {
                    this.ObjectNameText.Text = this.Workspace.GetSelectedReportObject().DisplayName;
                    this.PositionText.Text = String.Format(ResourceLookup.Get(167685915), this.Workspace.GetSelectedReportObject().Left, this.Workspace.GetSelectedReportObject().Top);
                    this.SizeText.Text = String.Format(ResourceLookup.Get(167685908), this.Workspace.GetSelectedReportObject().Width, this.Workspace.GetSelectedReportObject().Height);
                }
            }
            // The object name gets a tooltip only when the text doesn't fit its MaxWidth.
            if (this.ObjectItem.IsVisible)
            {
                if (WpfUtil.DoesTextFit(ObjectNameText.Text, ObjectNameText.MaxWidth, ObjectNameText.FontFamily, ObjectNameText.FontSize, ObjectNameText.Foreground))
                {
                    ObjectNameText.ToolTip = null;
                }
                else
                {
                    ObjectNameText.ToolTip = ObjectNameText.Text;
                }
            }
            this.RefreshActionCountStatus(recount);
            this.RefreshErrorStatus(recount);
        }

        /// <summary>
        /// Server storage shows the selected link's space name and uses its description, first
        /// letter lowercased, for the tooltip. Local storage shows the folder's file name and the
        /// full path. With neither, the text and tooltip are cleared.
        /// </summary>
        private void RefreshStorageStatus()
        {
            this.FileNameText.Text = String.Empty;
            string text = String.Empty;
            if (StorageSettings.IsServerStorage())
            {
                if (ServerConnections.GetState().SelectedServerLink != null)
                {
                    this.FileNameText.Text = ServerConnections.GetState().SelectedServerLink.SelectedSpaceName ?? String.Empty;
                    text = StringUtil.LowercaseFirst(ServerConnections.GetState().SelectedServerLink.Description);
                }
            }
            else if (!string.IsNullOrEmpty(StorageSettings.GetLocalStoragePath()))
            {
                FileNameText.Text = System.IO.Path.GetFileName(StorageSettings.GetLocalStoragePath()) ?? String.Empty;
                text = StorageSettings.GetLocalStoragePath();
            }
            WpfUtil.SetToolTip(string.IsNullOrEmpty(text) ? null : ResourceLookup.Get(167685892) + text,
                this.FileIcon,
                this.FileNameText);
        }

        /// <summary>
        /// Shows the selected module's Name. The tooltip is removed when there is no name.
        /// </summary>
        private void RefreshModuleStatus()
        {
            string name = this.GetCurrentProject().SelectedModule != null ? this.GetCurrentProject().SelectedModule.Name : string.Empty;
            this.ModuleNameText.Text = name;
            WpfUtil.SetToolTip(string.IsNullOrEmpty(name) ? null : ResourceLookup.Get(167685985) + name,
                this.ModuleIcon,
                this.ModuleNameText);
        }

        /// <summary>
        /// With recount, the project's counter is recomputed for the selected module first. When
        /// the count is 0 the item is hidden and its old text is left alone. For example, a count
        /// of 3 shows "3" with a quantity tooltip.
        /// </summary>
        public void RefreshActionCountStatus(bool recount)
        {
            if (recount)
            {
                this.GetCurrentProject().UpdateUncalculatedActionCounter(this.GetSelectedModule());
            }
            WpfUtil.SetVisibility(this.GetCurrentProject().UncalculatedActionCount > 0, this.UncalculatedItem);
            if (this.GetCurrentProject().UncalculatedActionCount > 0)
            {
                this.UncalculatedCountText.Text = this.GetCurrentProject().UncalculatedActionCount.ToString();
                this.UncalculatedIcon.ToolTip = ContractsUtil.QuantityString(this.GetCurrentProject().UncalculatedActionCount, ResourceLookup.Get(167685963)) + ResourceLookup.Get(167685958);
            }
        }

        /// <summary>
        /// With recount, a Model is built for the selected module and the error and warning arrays
        /// are counted into the project. Otherwise the stored counts are used. Link text is set
        /// only for nonzero counts, and the visibility lines below hide zero-count items.
        /// </summary>
        public void RefreshErrorStatus(bool recount)
        {
            if (recount)
            {
                Morph.Engine.Model model = new Morph.Engine.Model(this.GetSelectedModule());
                Morph.CSContracts.Errors.Error[] errors = Morph.Engine.ModelServices.CollectErrors(model);
                Morph.CSContracts.Errors.Warning[] warnings = Morph.Engine.ModelServices.CollectWarnings(model);
                this.GetCurrentProject().ErrorCount = errors.Length;
                this.GetCurrentProject().WarningCount = warnings.Length;
            }
            if (this.GetCurrentProject().ErrorCount > 0)
            {
                this.ErrorLink.LinkText = ContractsUtil.QuantityString(this.GetCurrentProject().ErrorCount, ResourceLookup.Get(167662772));
                this.ErrorIcon.ToolTip = ContractsUtil.QuantityString(this.GetCurrentProject().ErrorCount, ResourceLookup.Get(167685288));
            }
            if (this.GetCurrentProject().WarningCount > 0)
            {
                // The warning link passes 99 as the cap to QuantityWithPlus, while its tooltip
                // uses the uncapped count.
                this.WarningLink.LinkText = ContractsUtil.QuantityWithPlus(this.GetCurrentProject().WarningCount, 99, ResourceLookup.Get(167662653));
                WpfUtil.SetToolTip(ContractsUtil.QuantityString(this.GetCurrentProject().WarningCount, ResourceLookup.Get(167662653)), this.WarningIcon, this.WarningLink);
            }
            WpfUtil.SetVisibility(this.GetCurrentProject().ErrorCount > 0 || this.GetCurrentProject().WarningCount > 0, this.ErrorsItem);
            // NoErrorsText depends only on the error count, so it shows next to warnings when
            // there are no errors.
            WpfUtil.SetVisibility(this.GetCurrentProject().ErrorCount == 0, this.NoErrorsText);
            WpfUtil.SetVisibility(this.GetCurrentProject().ErrorCount > 0, this.ErrorIcon, this.ErrorLink);
            WpfUtil.SetVisibility(this.GetCurrentProject().WarningCount > 0, this.WarningsItem);
        }

        public bool IsEditorExpanded()
        {
            return editorExpanded;
        }

        private void SetEditorExpanded(bool expanded)
        {
            this.editorExpanded = expanded;
        }

        /// <summary>
        /// The editor row takes all the space, and the content and status rows shrink to zero.
        /// EditorTab is selected.
        /// </summary>
        public void ExpandEditor()
        {
            if (this.IsEditorExpanded())
            {
                return;
            }
            SetEditorExpanded(true);
            this.EditorRow.Height = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star);
            this.ContentRow.Height = new System.Windows.GridLength(0);
            this.StatusRow.Height = new System.Windows.GridLength(0);
            this.MainTabs.SelectedItem = this.EditorTab;
        }

        /// <summary>
        /// The editor row returns to 100 px, content takes the remaining space and the status row
        /// sizes to its content. HomeTab is selected and focused only when asked.
        /// </summary>
        public void CollapseEditor(bool selectHomeTab)
        {
            if (!this.IsEditorExpanded())
            {
                return;
            }
            SetEditorExpanded(false);
            this.EditorRow.Height = new System.Windows.GridLength(100);
            this.ContentRow.Height = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star);
            this.StatusRow.Height = System.Windows.GridLength.Auto;
            if (selectHomeTab)
            {
                this.MainTabs.SelectedItem = this.HomeTab;
                HomeTab.Focus();
            }
        }

        /// <summary>
        /// Until the first screen has been completed once, the splash replaces the tabs, workspace
        /// and status bar.
        /// </summary>
        private void ShowStartupSplashIfNeeded()
        {
            if (!CommandContext.GetSettings().FirstScreenCompleted)
            {
                WpfUtil.SetVisibility(false, this.MainTabs, this.Workspace, this.MainStatusBar);
                WpfUtil.SetVisibility(true, this.StartupSplashView);
            }
        }

        /// <summary>
        /// Reverses the splash swap and starts with the editor expanded. The welcome page appears
        /// only if the splash asks for it.
        /// </summary>
        private void OnSplashCompleted(object sender, System.EventArgs e)
        {
            WpfUtil.SetVisibility(false, this.StartupSplashView);
            WpfUtil.SetVisibility(true, this.MainTabs, this.Workspace, this.MainStatusBar);
            this.ExpandEditor();
            if (this.StartupSplashView.ShouldShowWelcome())
            {
                this.StartPanelView.ShowWelcome();
            }
        }

        /// <summary>
        /// Dispatcher.Invoke puts the start-panel update on the window's thread, whichever thread
        /// raised the collection change.
        /// </summary>
        public void OnDatasetsChanged(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new System.Action(delegate ()
            {
                this.StartPanelView.ShowNews(CommandContext.GetNewsFeed());
            }));
        }

        private void OnStorageChanged(object sender, System.EventArgs e)
        {
            this.RefreshStorageStatus();
        }

        private void OnLicenseStatusChanged(object sender, ModelChangedEventArgs e)
        {
            this.RefreshStartPanel();
        }

        /// <summary>
        /// An empty or null pick is ignored. confirmSave is true because no save prompt has run on
        /// this path.
        /// </summary>
        private void OpenRecentProject()
        {
            string path = RecentProjectPicker.Pick();
            if (!String.IsNullOrEmpty(path))
            {
                this.OpenProjectFile(path, true);
            }
        }

        /// <summary>
        /// Requires a saved, unchanged project and confirmed documentation options. It then builds
        /// the documentation and passes the returned path to Process.Start.
        /// </summary>
        private void GenerateDocumentation()
        {
            if (string.IsNullOrEmpty(this.GetCurrentProject().FilePath) || this.GetCurrentProject().IsChanged)
            {
                if (!MessageService.Confirm(ResourceLookup.Get(167685174), this))
                {
                    return;
                }
                if (!SaveProject(false))
                {
                    return;
                }
            }
            if (!DocumentationOptionsDialog.Confirm(this.GetCurrentProject(), this))
            {
                return;
            }
            HistoryRecorder.LogDocumentation();
            try
            {
                Process.Start(DocumentationBuilder.Build(this.GetCurrentProject(), StorageSettings.GetDocumentationFolder()));
            }
            catch (DocumentationException ex)
            {
                MessageService.ShowError(ex.Message, this);
            }
            catch (System.Exception ex)
            {
                HistoryRecorder.LogError(ex, null);
                MessageService.ShowError(ResourceLookup.Get(167685193) + ex.Message, this);
            }
        }

        private void LaunchReport()
        {
            ReportLauncher.Launch(this.GetCurrentProject());
        }

        /// <summary>
        /// Stops if ApplyContentState returns false. A sandbox import either adds a new sandbox,
        /// when no sandbox name is returned, or replaces the named sandbox's dataset. Other kinds
        /// build an ImportDatasetAction from a file path or from the connector, flag it as edited
        /// and add it to the workspace.
        /// </summary>
        private void RunImportWizard()
        {
            this.CollapseEditor(true);
            string path;
            Morph.CSContracts.Actions.ImportDatasetAction action;
            ImportKind kind;
            Morph.FSContracts.Dataset dataset;
            string sandboxName;
            Morph.CSContracts.DataConnectors.DataConnectorDefinition connector;
            bool useConnector;
            bool? applied = this.GetDetailHost().ApplyContentState(true);
            if (!applied.GetValueOrDefault() && applied.HasValue)
            {
                return;
            }
            if (ImportWizard.TryRun(this.GetSelectedModule(), out kind, out path, out dataset, out sandboxName, out connector, out useConnector))
            {
                if (kind == ImportKind.Sandbox)
                {
                    if (string.IsNullOrEmpty(sandboxName))
                    {
                        this.Workspace.AddSandboxFromDataset(dataset);
                        return;
                    }
                    this.Workspace.ReplaceSandboxDataset(sandboxName, dataset);
                    return;
                }
                action = kind == ImportKind.File
                    ? new Morph.CSContracts.Actions.ImportDatasetAction(path)
                    : new Morph.CSContracts.Actions.ImportDatasetAction(useConnector, connector, path);
                action.IsEdited = true;
                this.Workspace.AddAction(action, null, System.IO.Path.GetFileName(path), true, false);
            }
        }

        #endregion

        #region CommandHelpers
        /// <summary>
        /// Recent-file entries go into RecentMenu, and a selection is routed to
        /// OnRecentFileSelected.
        /// </summary>
        private void RegisterRecentFiles()
        {
            CommandContext.GetRecentFiles().RegisterMenuItems(this.RecentMenu.GetMenu().Items);
            CommandContext.GetRecentFiles().SubscribeOpen(OnRecentFileSelected);
        }

        /// <summary>
        /// Opens the path only if the detail content is applied and the save prompt passes. The
        /// detail panel is cleared and auto-run stopped before the open, so confirmSave is false.
        /// </summary>
        private void OnRecentFileSelected(object sender, ObjectEventArgs<System.Tuple<MenuItem, string>> e)
        {
            var saveIsCancelled = this.GetDetailHost().ApplyContentState(true);
            if (!(!saveIsCancelled.GetValueOrDefault() && saveIsCancelled.HasValue) && this.ConfirmSaveChanges())
            {
                this.GetDetailHost().SetPanel(null);

                if (this.Workspace.GetCurrentModule().AutoRun)
                {
                    AutoRunner.Stop();
                }

                this.OpenProjectFile(e.Object.Item2, false);
            }
        }

        /// <summary>
        /// Does nothing when ChangeNotifier has nothing to undo. The undo name is logged before
        /// Undo runs, so the log names the step being undone. A failure goes to ReportError instead
        /// of propagating.
        /// </summary>
        public void RunPrimaryAction()
        {
            if (!ChangeNotifier.CanUndo())
            {
                return;
            }

            try
            {
                HistoryRecorder.LogUndo(ChangeNotifier.GetUndoName());
                ChangeNotifier.Undo();
                this.GetDetailHost().RefreshContent();
                this.RefreshStatusBar(false);
            }
            catch (System.Exception ex)
            {
                CommandContext.ReportError(ex, ResourceLookup.Get(167641550));
            }
        }

        /// <summary>
        /// The redo counterpart of RunPrimaryAction, with the same logging order and error
        /// handling.
        /// </summary>
        public void RunSecondaryAction()
        {
            if (!ChangeNotifier.CanRedo())
            {
                return;
            }

            try
            {
                HistoryRecorder.LogRedo(ChangeNotifier.GetRedoName());
                ChangeNotifier.Redo();
                this.GetDetailHost().RefreshContent();
                this.RefreshStatusBar(false);
            }
            catch (System.Exception ex)
            {
                CommandContext.ReportError(ex, ResourceLookup.Get(167641550));
            }
        }
        #endregion

        /// <summary>
        /// Blocks the mouse through hit testing and the keyboard through OnPreviewKeyDown.
        /// EndInputLock must be called to release both.
        /// </summary>
        public void BeginInputLock()
        {
            this.IsHitTestVisible = false;
            inputLocked = true;
        }

        public void EndInputLock()
        {
            this.IsHitTestVisible = true;
            inputLocked = false;
        }

        #region WindowStateSaveRetriveActions
        /// <summary>
        /// A saved Minimized state becomes Normal, so the window never opens minimized. Stored
        /// bounds are applied only in the Normal state.
        /// </summary>
        private void RestoreWindowState()
        {
            System.Windows.WindowState state = CommandContext.GetSettings().MainWindowState;
            if (state == System.Windows.WindowState.Minimized)
            {
                state = System.Windows.WindowState.Normal;
            }
            this.WindowState = state;
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                WindowPlacement.Restore(this, CommandContext.GetSettings().MainWindowLocationAndSize, false);
            }
            this.Workspace.LoadSettings();
        }

        /// <summary>
        /// Bounds are stored only in the Normal state, so closing while maximized keeps the last
        /// normal bounds for next time.
        /// </summary>
        private void SaveWindowState()
        {
            CommandContext.GetSettings().MainWindowState = this.WindowState;
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                WindowPlacement.Store(this, CommandContext.GetSettings().MainWindowLocationAndSize);
            }
            this.Workspace.SaveSettings();
        }
        #endregion
        #region Logo&Version
        private void OnLogoMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CommandContext.ShowAbout();
        }

        private void OnHomePageImageClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CommandContext.OpenHomePage();
        }

        private void OnCommunityImageMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CommandContext.OpenCommunity();
        }

        /// <summary>
        /// The version text is a resource prefix followed by the application version string.
        /// </summary>
        private void SetProductInfo()
        {
            this.ProductNameText.Text = WpfUtil.GetApplicationProductName();
            this.CopyrightText.Text = WpfUtil.GetApplicationCopyright();
            this.VersionText.Text = ResourceLookup.Get(167685356) + WpfUtil.GetApplicationVersionString();
        }
        #endregion

        /// <summary>
        /// Dispatcher.Invoke runs the license refresh on the window's thread, whichever thread
        /// raised the order status change.
        /// </summary>
        public void RefreshStartPanel()
        {
            this.Dispatcher.Invoke(new System.Action(delegate()
            {
                this.StartPanelView.RefreshLicense();
            }));
        }

        #region WindowHelpThumbnails
        
        /// <summary>
        /// Finds the commands and associates the a helper message with them.
        /// Should be called for tab to already have been initialized.
        /// </summary>
        private void AttachHelpToolTips()
        {
            // The buttons are copied into a list before the loop runs.
            var buttons = new System.Collections.Generic.List<System.Windows.Controls.Control>(WpfUtil.FindLogicalChildren<ButtonBase>(this.MainTabs));
            foreach (var button in buttons)
            {
                System.Windows.Input.RoutedCommand command = null;
                command = (System.Windows.Input.RoutedCommand)((ButtonBase)button).Command;
                if (command != null && HelpTexts.HasHelp(command.Name))
                {
                    // A button inside a CommandButton gets the tooltip on that parent, so hovering
                    // anywhere on the composite control shows the help.
                    var parent = WpfUtil.FindParentByType<CommandButton>(button);
                    if (parent == null)
                    {
                        button.ToolTip = this.helpToolTip;
                        button.ToolTipOpening += OnHelpToolTipOpening;
                    }
                    else
                    {
                        parent.ToolTip = this.helpToolTip;
                        parent.ToolTipOpening += OnHelpToolTipOpening;
                    }
                }
                else if (HelpTexts.HasHelp(button.Name))
                {
                    button.ToolTip = this.helpToolTip;
                    button.ToolTipOpening += OnHelpToolTipOpening;
                }
            }
        }

        /// <summary>
        /// A CommandButton sender exposes its command through ButtonCommand, and other senders
        /// through Command. Undo and redo add their notifier hint as the argument. Without a
        /// command, help text is looked up by the control's Name with an empty argument.
        /// </summary>
        private void OnHelpToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
        {
            System.Windows.Input.RoutedCommand command = null;
            if (sender is CommandButton)
            {
                command = (System.Windows.Input.RoutedCommand)((CommandButton)sender).ButtonCommand;
            }
            else
            {
                command = (System.Windows.Input.RoutedCommand)((ButtonBase)sender).Command;
            }
            if (command != null)
            {
                string argument = String.Empty;
                if (command.Name == ResourceLookup.Get(167641550))
                {
                    argument = ChangeNotifier.GetUndoHint();
                }
                else if (command.Name == ResourceLookup.Get(167641403))
                {
                    argument = ChangeNotifier.GetRedoHint();
                }
                this.helpToolTip.Content = HelpTexts.GetText(command.Name, argument);
                return;
            }
            this.helpToolTip.Content = HelpTexts.GetText(((Control)sender).Name, String.Empty);
        }
        #endregion
        #region StatusBarActions

        /// <summary>
        /// Formats the width and length with a resource number format and joins them with a
        /// resource separator. The tooltip repeats the caption and both quantities. For example,
        /// width 5 and length 120 give the two numbers on either side of the separator.
        /// </summary>
        private void SetInputInfo(TextBlock infoText, Image icon, string caption, int width, int length)
        {
            infoText.Text = width.ToString(ResourceLookup.Get(167736889)) + ResourceLookup.Get(167685272) + length.ToString(ResourceLookup.Get(167736889));
            WpfUtil.SetToolTip(caption + ResourceLookup.Get(167746920) + ContractsUtil.QuantityString(width, ResourceLookup.Get(167709966)) + ResourceLookup.Get(167718423) + ContractsUtil.QuantityString(length, ResourceLookup.Get(167742496)), icon, infoText);
        }

        /// <summary>
        /// Does nothing unless the action's output is valid. The field and row counts turn to the
        /// Changed brush only when they differ from the first input's, and only for an action after
        /// the first in its table.
        /// </summary>
        private void SetOutputInfo(Morph.CSContracts.Actions.ActionBase action)
        {
            if (!action.IsOutputValid)
            {
                return;
            }
            var index = action.Table.Actions.IndexOf(action);
            var output = action.FirstOutput.Dataset;
            var hasDifferentFieldSize = false;
            var hasDifferentLength = false;
            if (action.InputCount > 0 && action.IsFirstInputCalculated)
            {
                // For example, an action at index 2 whose input has 10 fields and whose output has
                // 12 shows the field count in the Changed brush. At index 0 it stays Normal.
                hasDifferentFieldSize = index > 0 && action.FirstInput.Dataset.Fields.Length != output.Fields.Length;
                hasDifferentLength = index > 0 && action.FirstInput.Dataset.Length != output.Length;
            }
            this.OutputFieldCountRun.Text = output.Fields.Length.ToString(ResourceLookup.Get(167736889));
            this.OutputFieldCountRun.Foreground = hasDifferentFieldSize ? StatusBrushes.Changed() : StatusBrushes.Normal();
            this.OutputRowCountRun.Text = output.Length.ToString(ResourceLookup.Get(167736889));
            this.OutputRowCountRun.Foreground = hasDifferentLength ? StatusBrushes.Changed() : StatusBrushes.Normal();
            WpfUtil.SetToolTip(ResourceLookup.Get(167685264) + ContractsUtil.QuantityString(output.Fields.Length, ResourceLookup.Get(167709966)) + ResourceLookup.Get(167718423) + ContractsUtil.QuantityString(output.Length, ResourceLookup.Get(167742496)), this.OutputIcon, this.OutputInfoText);
        }

        /// <summary>
        /// Runs only when the workspace has metadata changes and an override dataset. Its length is
        /// compared with the active action's valid output length; with no valid output, the Normal
        /// brush is used.
        /// </summary>
        private void SetRowCountInfo()
        {
            Morph.FSContracts.IDataset dataset = this.Workspace.GetOverrideDataset();
            if (Workspace.HasMetadataChanges() && dataset != null)
            {
                RowCountText.Text = dataset.Length.ToString(ResourceLookup.Get(167736889));
                if (this.Workspace.GetActiveAction() != null && this.Workspace.GetActiveAction().IsOutputValid)
                {
                    int outputLength = this.Workspace.GetActiveAction().FirstOutput.Dataset.Length;
                    this.RowCountText.Foreground = dataset.Length != outputLength ? StatusBrushes.Changed() : StatusBrushes.Normal();
                }
                else
                {
                    this.RowCountText.Foreground = StatusBrushes.Normal();
                }
                WpfUtil.SetToolTip(ResourceLookup.Get(167685249) + ContractsUtil.QuantityString(dataset.Length, ResourceLookup.Get(167742496)), this.RowIcon, this.RowCountText);
            }
        }

        private void SetRowNumberInfo()
        {
            if (this.Workspace.GetActiveTableControl() != null && this.Workspace.GetActiveTableControl().DataGrid.GetCurrentRowIndex() > -1)
            {
                // The grid index is zero-based and shown one-based. For example, index 0 displays
                // as 1.
                string text = (this.Workspace.GetActiveTableControl().DataGrid.GetCurrentRowIndex() + 1).ToString(ResourceLookup.Get(167736889));
                this.RowNumberText.Text = text;
                WpfUtil.SetToolTip(ResourceLookup.Get(167685360) + text, this.RowNumberIcon, this.RowNumberText);
            }
        }

        /// <summary>
        /// The error icon and error link list errors, and the warning handlers list warnings.
        /// </summary>
        private void OnErrorIconClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.ShowIssues(false);
        }

        private void OnErrorLinkClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ShowIssues(false);
        }

        private void OnWarningIconClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.ShowIssues(true);
        }

        private void OnWarningLinkClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ShowIssues(true);
        }

        /// <summary>
        /// Does nothing if the item is already visible. After a 500 ms delay it shows singular or
        /// counted text, unless HideSavingIndicator ran in the meantime. For example, a save that
        /// finishes within 200 ms never shows the item.
        /// </summary>
        public async void ShowSavingIndicator(int count)
        {
            if (this.SavingItem.IsVisible)
            {
                return;
            }
            savingHidden = false;
            await Task.Delay(500);
            if (count == 1)
            {
                SavingText.Text = ResourceLookup.Get(167683152);
            }
            else
            {
                SavingText.Text = string.Format(ResourceLookup.Get(167683137), count);
            }
            if (!savingHidden)
            {
                WpfUtil.SetVisibility(true, this.SavingItem);
            }
        }

        /// <summary>
        /// Setting the flag before hiding stops a pending ShowSavingIndicator from revealing the
        /// item afterwards.
        /// </summary>
        public void HideSavingIndicator()
        {
            savingHidden = true;
            WpfUtil.SetVisibility(false, this.SavingItem);
        }
        #endregion
    }
}
