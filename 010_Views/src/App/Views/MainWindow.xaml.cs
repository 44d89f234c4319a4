/*
 * Runs the application's main window, joining the shared Workspace with its session, navigator,
 * clipboard, undo and drag-drop helpers in the constructor. It maps keyboard gestures and routed
 * commands onto workspace and project operations. Commands pass through CommandBinding_CanExecute
 * and CommandBinding_Executed, which pick their branch by comparing command names; before
 * dispatching, Executed commits pending edits and asks the session whether it may leave. The
 * current project lives in one field set by SetProject, and both NewProject and LoadProject finish
 * in OnProjectLoaded, which resets undo, shortcuts and views. Script, execution, catalog and
 * home-layout flags are re-read by UpdateCommandState and UpdateStatusBar after each change to
 * keep tabs, title and status bar in step.
 */
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Thumbnails;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace App.Views
{
    internal sealed partial class MainWindow : Window, IWorkspaceHost, ILocalizeable
    {
        #region RoutedCommands

        /// <summary>
        /// Each command's Name comes from a string lookup when the type is initialized. The
        /// handlers below identify commands only by comparing these names, so if two lookups
        /// returned the same string, the first matching branch would handle both. No gestures are
        /// set here: RegisterInputGestures adds most of them, and UpdateCommandState moves the
        /// Delete key between commands.
        /// </summary>
        public static RoutedCommand RunModelCommand = new RoutedCommand(StringLookup.GetString(1634094897), typeof(MainWindow));
        public static RoutedCommand RefreshCommand = new RoutedCommand(StringLookup.GetString(1634094883), typeof(MainWindow));
        public static RoutedCommand RunAllCommand = new RoutedCommand(StringLookup.GetString(1634094873), typeof(MainWindow));
        public static RoutedCommand ApplyChangesCommand = new RoutedCommand(StringLookup.GetString(1634094857), typeof(MainWindow));
        public static RoutedCommand EditParametersCommand = new RoutedCommand(StringLookup.GetString(1634094969), typeof(MainWindow));
        public static RoutedCommand PreviousStepCommand = new RoutedCommand(StringLookup.GetString(1634094946), typeof(MainWindow));
        public static RoutedCommand ResetCommand = new RoutedCommand(StringLookup.GetString(1634094926), typeof(MainWindow));
        public static RoutedCommand OpenEditorCommand = new RoutedCommand(StringLookup.GetString(1634095032), typeof(MainWindow));
        public static RoutedCommand CloseEditorCommand = new RoutedCommand(StringLookup.GetString(1634095019), typeof(MainWindow));
        public static RoutedCommand ToggleToolbarCommand = new RoutedCommand(StringLookup.GetString(1634095005), typeof(MainWindow));
        public static RoutedCommand NewTableCommand = new RoutedCommand(StringLookup.GetString(1634095099), typeof(MainWindow));
        public static RoutedCommand DuplicateCommand = new RoutedCommand(StringLookup.GetString(1634095093), typeof(MainWindow));
        public static RoutedCommand DuplicateAllCommand = new RoutedCommand(StringLookup.GetString(1634095067), typeof(MainWindow));
        public static RoutedCommand DeleteAllCommand = new RoutedCommand(StringLookup.GetString(1634095047), typeof(MainWindow));
        public static RoutedCommand DeleteCommand = new RoutedCommand(StringLookup.GetString(1634198726), typeof(MainWindow));
        public static RoutedCommand MoveUpCommand = new RoutedCommand(StringLookup.GetString(1634141152), typeof(MainWindow));
        public static RoutedCommand MergeCommand = new RoutedCommand(StringLookup.GetString(1634122595), typeof(MainWindow));
        public static RoutedCommand MergeAllCommand = new RoutedCommand(StringLookup.GetString(1634094133), typeof(MainWindow));
        public static RoutedCommand ShowMenuCommand = new RoutedCommand(StringLookup.GetString(1634094110), typeof(MainWindow));
        /// <summary>
        /// In CommandBinding_Executed this command fits the selected table view's columns. The copy
        /// of a table itself is done by CopyTableCommand, which owns Ctrl+C.
        /// </summary>
        public static RoutedCommand CopyCommand = new RoutedCommand(StringLookup.GetString(1634094092), typeof(MainWindow));
        /// <summary>
        /// BoldCommand (Ctrl+B) and BoldItalicCommand (Ctrl+Shift+B) both add a table through
        /// Workspace.AddTable in Executed, differing only in the two flags passed. Their CanExecute
        /// is Workspace.CanAddTable.
        /// </summary>
        public static RoutedCommand BoldCommand = new RoutedCommand(StringLookup.GetString(1634094205), typeof(MainWindow));
        public static RoutedCommand BoldItalicCommand = new RoutedCommand(StringLookup.GetString(1634094178), typeof(MainWindow));
        public static RoutedCommand ItalicCommand = new RoutedCommand(StringLookup.GetString(1634094153), typeof(MainWindow));
        public static RoutedCommand ZoomInCommand = new RoutedCommand(StringLookup.GetString(1634094265), typeof(MainWindow));
        public static RoutedCommand QuitCommand = new RoutedCommand(StringLookup.GetString(1634094252), typeof(MainWindow));
        public static RoutedCommand PasteCommand = new RoutedCommand(StringLookup.GetString(1634094236), typeof(MainWindow));
        public static RoutedCommand CutCommand = new RoutedCommand(StringLookup.GetString(1634094208), typeof(MainWindow));
        public static RoutedCommand RenameCommand = new RoutedCommand(StringLookup.GetString(1634094314), typeof(MainWindow));
        public static RoutedCommand SaveAsCommand = new RoutedCommand(StringLookup.GetString(1634094301), typeof(MainWindow));
        public static RoutedCommand PrintCommand = new RoutedCommand(StringLookup.GetString(1634094272), typeof(MainWindow));
        public static RoutedCommand UndoCommand = new RoutedCommand(StringLookup.GetString(1634107572), typeof(MainWindow));
        public static RoutedCommand RedoCommand = new RoutedCommand(StringLookup.GetString(1634107555), typeof(MainWindow));
        public static RoutedCommand SelectAllCommand = new RoutedCommand(StringLookup.GetString(1634094391), typeof(MainWindow));
        public static RoutedCommand HelpContentsCommand = new RoutedCommand(StringLookup.GetString(1634094373), typeof(MainWindow));
        public static RoutedCommand GoToCommand = new RoutedCommand(StringLookup.GetString(1634094346), typeof(MainWindow));
        public static RoutedCommand SearchCommand = new RoutedCommand(StringLookup.GetString(1634094340), typeof(MainWindow));
        public static RoutedCommand ExportCommand = new RoutedCommand(StringLookup.GetString(1634094440), typeof(MainWindow));
        public static RoutedCommand ImportCommand = new RoutedCommand(StringLookup.GetString(1634094419), typeof(MainWindow));
        public static RoutedCommand ImportDatasetCommand = new RoutedCommand(StringLookup.GetString(1634094402), typeof(MainWindow));
        public static RoutedCommand CancelCalculationCommand = new RoutedCommand(StringLookup.GetString(1634094516), typeof(MainWindow));
        public static RoutedCommand DeleteKeyCommand = new RoutedCommand(StringLookup.GetString(1634094494), typeof(MainWindow));
        public static RoutedCommand ZoomFitCommand = new RoutedCommand(StringLookup.GetString(1634094471), typeof(MainWindow));
        public static RoutedCommand ShowGridCommand = new RoutedCommand(StringLookup.GetString(1634094581), typeof(MainWindow));
        public static RoutedCommand ShowStatusCommand = new RoutedCommand(StringLookup.GetString(1634094555), typeof(MainWindow));
        /// <summary>
        /// Executed handles this command by calling Close, and it is on the list that skips the
        /// ConfirmLeave prompt. The leave and save checks then happen in OnClosing instead.
        /// </summary>
        public static RoutedCommand AboutCommand = new RoutedCommand(StringLookup.GetString(1634094536), typeof(MainWindow));
        public static RoutedCommand HelpCommand = new RoutedCommand(StringLookup.GetString(1634094535), typeof(MainWindow));
        public static RoutedCommand ContextHelpCommand = new RoutedCommand(StringLookup.GetString(1634093618), typeof(MainWindow));
        public static RoutedCommand ValidateCommand = new RoutedCommand(StringLookup.GetString(1634172908), typeof(MainWindow));
        public static RoutedCommand CheckUpdatesCommand = new RoutedCommand(StringLookup.GetString(1634093601), typeof(MainWindow));
        public static RoutedCommand ShowLogCommand = new RoutedCommand(StringLookup.GetString(1634170743), typeof(MainWindow));
        public static RoutedCommand OptionsCommand = new RoutedCommand(StringLookup.GetString(1634093591), typeof(MainWindow));
        public static RoutedCommand CopyTableCommand = new RoutedCommand(StringLookup.GetString(1634140281), typeof(MainWindow));
        /// <summary>
        /// Executed handles this command by calling ProjectLauncher.Launch with no owner window. It
        /// is one of the commands that pass force=true to ConfirmLeave.
        /// </summary>
        public static RoutedCommand FitColumnsCommand = new RoutedCommand(StringLookup.GetString(1634093691), typeof(MainWindow));
        public static RoutedCommand ToggleFilterCommand = new RoutedCommand(StringLookup.GetString(1634173235), typeof(MainWindow));

        #endregion

        #region Instance Variables

        /// <summary>
        /// Indicates whether the data catalog is open
        /// </summary>
        bool isCatalogOpen;

        /// <summary>
        /// The Project
        /// </summary>
        Project project;

        /// <summary>
        /// Indicates whether the busy indicator was hidden while it was pending
        /// </summary>
        bool isBusyIndicatorHidden;

        /// <summary>
        /// Indicates whether to disable keyboard interaction temporarily.
        /// </summary> 
        bool isKeyboardInteractionDisabled = false;

        /// <summary>
        /// Indicates whether the home tab is expanded over the workspace
        /// </summary>
        bool isHomeExpanded;

        /// <summary>
        /// A single ToolTip instance is shared by every button that ShowContextHelpOnMouseOver
        /// hooks up. ButtonBaseTooltip_ToolTipOpening refills its Content for whichever element is
        /// opening it, so nothing should cache the content between openings.
        /// </summary>
        ToolTip tbFilePathTooltip = new ToolTip();

        #endregion

        #region Constructors

        /// <summary>
        /// Standard constructor
        /// </summary>
        public MainWindow()
        {
            //Initialize the UI
            InitializeComponent();

            this.Icon = AppServices.GetApplicationIcon();

            // The window passes itself as the IWorkspaceHost, so this must run before any of the
            // helpers below that take Workspace or read Workspace.Session and Workspace.Navigator.
            Workspace.Initialize(this);
            InitializeProductInfo();
            // The clipboard, undo and drag-drop helpers are bound to this one Workspace instance.
            // UndoManager is cleared again on every project load in OnProjectLoaded.
            WorkspaceClipboard.Initialize(Workspace);
            UndoManager.Initialize(Workspace);
            WorkspaceDragDrop.Initialize(Workspace);
            // The session and navigator are read through Workspace on every call (GetSession,
            // GetNavigator) rather than stored, so they must exist once Workspace.Initialize has
            // returned.
            GetSession().Attach(Workspace);
            Workspace.GetScriptEditor().SetOptionsView(ViewOptionsView);
            Workspace.GetScriptEditor().SetModeSelector(ModeSelector);
            GetNavigator().Attach(Workspace);
            GetNavigator().SetOwner(this);
            // The commands are static, so each time a MainWindow is constructed it appends its
            // gestures again to the same InputGestures collections.
            RegisterInputGestures();
            // Restores the saved window state and bounds, then lets the Workspace read its own
            // saved layout through OnMainWindowLoad.
            ReadWindowState();
            InitializeRecentFiles();

            // Subscribes to the tab collection view's CurrentChanging, so MainTabs_CurrentChanging
            // can veto a tab switch when the session refuses to leave or an edit cannot be ended.
            MainTabs.Items.CurrentChanging += new CurrentChangingEventHandler(MainTabs_CurrentChanging);

            // Both connect and disconnect events re-run UpdateServerStatus, so the server name and
            // tooltip in the status bar follow the connection.
            ConnectorHostProvider.AddServerConnectedHandler(new EventHandler((sender, e) => { UpdateServerStatus(); }));
            ConnectorHostProvider.AddServerDisconnectedHandler(new EventHandler((sender, e) => { UpdateServerStatus(); }));
            // A change of spaces reloads the connector registry. That reload presumably raises the
            // registry's Changed event, which ConnectorRegistry_Changed also turns into a status
            // update.
            ConnectorHostProvider.AddSpacesChangedHandler(new EventHandler((sender, e) => { ConnectorRegistry.Reload(); }));
            ConnectorRegistry.AddChangedHandler(new EventHandler(ConnectorRegistry_Changed));
            // RefreshDataView goes through Dispatcher.Invoke, so a license change raised on
            // another thread still reaches DataView on the UI thread.
            LicenseManager.AddLicenseChangedHandler(new EventHandler<LicenseInfo>((sender, e) => { RefreshDataView(); }));

            // Runs last so the first-run screen can hide MainTabs, Workspace and StatusStrip,
            // which all exist after InitializeComponent.
            ShowStartupViewIfRequired();
        }

        #endregion

        #region Services

        public AnalysisSession GetSession()
        {
            return Workspace.Session;
        }

        public ModuleNavigator GetNavigator()
        {
            return Workspace.Navigator;
        }

        public SelectionService GetSelection()
        {
            return Workspace.GetSelectionService();
        }

        #endregion

        #region Window Events

        protected override void OnClosing(CancelEventArgs e)
        {
            // When the application is already shutting down, every check below is skipped: no
            // editor close, no save prompt, no session disposal and no window-state save.
            if (!AppServices.IsShuttingDown())
            {
                // Editors are closed and calculation is stopped before the session is asked to
                // confirm leaving, so ConfirmLeave sees a settled state.
                Workspace.CloseEditors();
                Workspace.StopCalculation();

                // ConfirmLeave returns a nullable bool and only an explicit false cancels closing.
                // A null answer lets the close go on to the save prompt.
                bool? canLeave = GetSession().ConfirmLeave(true);
                if (canLeave == false)
                {
                    e.Cancel = true;
                    return;
                }

                // Returns false when the user cancels the save prompt or when saving fails. Either
                // way the window stays open with the project untouched.
                if (!ConfirmSaveChanges())
                {
                    e.Cancel = true;
                    return;
                }

                // The session is disposed only after both confirmations pass, so a cancelled close
                // leaves it usable. Window state is saved after it.
                GetSession().Dispose();
                SaveWindowState();
            }

            base.OnClosing(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // This marks the key handled and returns, so the shortcut branches below are not
            // evaluated while keyboard interaction is disabled.
            if (isKeyboardInteractionDisabled)
            {
                e.Handled = true;
                return;
            }

            // Modifier state is read from the global Keyboard, not from the event, and it also
            // counts Control or Shift held alongside other modifiers.
            bool isControl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            bool isShift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            // Ctrl+Tab and Ctrl+Shift+Tab cycle workspace panels, but only when home is collapsed,
            // no calculation runs and the wireframe is hidden. Otherwise any Tab pressed with
            // Control is marked handled so it cannot reach the tab control, while a plain Tab
            // passes through.
            if (e.Key == Key.Tab)
            {
                if (!IsHomeExpanded() && !GetSession().IsCalculating() && !Workspace.IsWireframeVisible())
                {
                    if (isControl && isShift)
                    {
                        Workspace.FocusPreviousPanel();
                        e.Handled = true;
                    }
                    else if (isControl)
                    {
                        Workspace.FocusNextPanel();
                        e.Handled = true;
                    }
                }
                else if (isControl || (isControl && isShift))
                {
                    // In this state the shortcut is swallowed rather than cycling panels. Since
                    // isControl alone already satisfies this condition, Ctrl+Shift+Tab is
                    // swallowed too.
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.F2)
            {
                // F2 is ignored while home is expanded or a calculation runs. Ctrl+F2 opens the
                // input interaction files only when the wireframe is hidden. Plain F2, or Ctrl+F2
                // while the wireframe shows, opens the wireframe.
                if (!IsHomeExpanded() && !GetSession().IsCalculating())
                {
                    if (isControl && !Workspace.IsWireframeVisible())
                    {
                        Workspace.ShowInputInteractionFiles();
                        e.Handled = true;
                    }
                    else
                    {
                        Workspace.ShowWireFrame();
                        e.Handled = true;
                    }
                }
            }
            else if (e.Key == Key.Next)
            {
                // Key.Next and Key.Prior are Page Down and Page Up. With Control held and the
                // wireframe hidden, they step the navigator to the next or previous file.
                if (isControl && !Workspace.IsWireframeVisible())
                {
                    GetNavigator().MoveToNextFile();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Prior)
            {
                if (isControl && !Workspace.IsWireframeVisible())
                {
                    GetNavigator().MoveToPreviousFile();
                    e.Handled = true;
                }
            }

            // The base handler still runs for handled keys, so other preview handlers see the
            // event with Handled already set.
            base.OnPreviewKeyDown(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // DataView is initialized before the startup project loads, because a failed license
            // check or news refresh later calls into it.
            DataView.Initialize();
            ShowContextHelpOnMouseOver();
            // Either opens a project given on the command line or creates an empty project. Until
            // this runs, GetProject() is null and UpdateStatusBar returns at once.
            LoadStartupProject();
            UpdateStatusBar(false);
            // Pumps pending dispatcher work so the loaded project and status bar are laid out
            // before the tab gets focus.
            WpfUtil.DoEvents();

            TabItem selectedTab = MainTabs.SelectedItem as TabItem;
            if (selectedTab != null)
            {
                selectedTab.Focus();
            }

            AppServices.GetTutorials().Initialize();
            // The handler is attached before Refresh so that items added by that refresh raise
            // News_CollectionChanged. The feed is refreshed only when news is enabled in settings.
            AppServices.GetNewsFeed().Items.CollectionChanged += new NotifyCollectionChangedEventHandler(News_CollectionChanged);
            if (AppServices.GetSettings().EnableNews)
            {
                AppServices.GetNewsFeed().Refresh();
            }
        }

        #endregion

        #region Commands

        private void RegisterInputGestures()
        {
            // These gestures also back the Executed branches whose effect differs from the field
            // name. For example, Ctrl+T (NewTableCommand) shows the work tab, and Ctrl+B adds a
            // table.
            NewTableCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));
            BoldCommand.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control));
            BoldItalicCommand.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control | ModifierKeys.Shift));
            RefreshCommand.InputGestures.Add(new KeyGesture(Key.F5));
            RunAllCommand.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.Control));
            EditParametersCommand.InputGestures.Add(new KeyGesture(Key.F6));
            UndoCommand.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control));
            RedoCommand.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));
            DuplicateCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
            DuplicateAllCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Shift));
            MergeCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control));
            MergeAllCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control | ModifierKeys.Shift));
            QuitCommand.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));
            ContextHelpCommand.InputGestures.Add(new KeyGesture(Key.F1, ModifierKeys.Shift));
            HelpCommand.InputGestures.Add(new KeyGesture(Key.F1));
            // Ctrl+C is bound to CopyTableCommand, whose CanExecute asks Workspace.CanCopyTable,
            // so the gesture is disabled when no table can be copied.
            CopyTableCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));
            FitColumnsCommand.InputGestures.Add(new KeyGesture(Key.F7));
            ToggleFilterCommand.InputGestures.Add(new KeyGesture(Key.F8));
            GoToCommand.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Control));
            SearchCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));
            ShowMenuCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Alt));
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Before initialization the handler leaves CanExecute at its default of false, so
            // every command stays disabled while InitializeComponent is still running.
            if (!this.IsInitialized)
            {
                return;
            }

            bool isCalculating = GetSession().IsCalculating();
            string name = ((RoutedCommand)e.Command).Name;

            // A linear name comparison picks the rule. Some names come straight from the string
            // lookup with no matching field; one of them is the same name that Executed maps to
            // SaveProject(false), and it is enabled only for a changed project. Any name not
            // listed is always enabled. DeleteCommand alone also requires that no calculation is
            // running.
            if (name == NewTableCommand.Name)
                e.CanExecute = CanShowWorkTab();
            else if (name == StringLookup.GetString(1634093666))
                e.CanExecute = GetProject() != null && GetProject().IsChanged;
            else if (name == RefreshCommand.Name)
                e.CanExecute = Workspace.CanRefresh();
            else if (name == RunAllCommand.Name || name == PreviousStepCommand.Name || name == ResetCommand.Name)
                e.CanExecute = ProjectHasModelObjects();
            else if (name == OpenEditorCommand.Name)
                e.CanExecute = CanLaunchProject();
            else if (name == ApplyChangesCommand.Name)
                e.CanExecute = Workspace.CanApplyChanges();
            else if (name == UndoCommand.Name)
                e.CanExecute = UndoManager.CanUndo();
            else if (name == RedoCommand.Name)
                e.CanExecute = UndoManager.CanRedo();
            else if (name == CopyTableCommand.Name)
                e.CanExecute = Workspace.CanCopyTable();
            else if (name == DeleteCommand.Name)
                e.CanExecute = Workspace.CanDelete() && !isCalculating;
            else if (name == MoveUpCommand.Name)
                e.CanExecute = Workspace.CanMoveUp();
            else if (name == MergeCommand.Name)
                e.CanExecute = Workspace.CanMerge();
            else if (name == MergeAllCommand.Name)
                e.CanExecute = Workspace.CanMergeAll();
            else if (name == DuplicateCommand.Name || name == DuplicateAllCommand.Name)
                e.CanExecute = Workspace.CanDuplicate();
            else if (name == BoldCommand.Name || name == BoldItalicCommand.Name)
                e.CanExecute = Workspace.CanAddTable();
            else if (name == ShowMenuCommand.Name)
                e.CanExecute = Workspace.CanShowMenu();
            else if (name == CopyCommand.Name)
                e.CanExecute = Workspace.CanCopy();
            else if (name == QuitCommand.Name)
                e.CanExecute = Workspace.CanQuit();
            else if (name == PasteCommand.Name)
                e.CanExecute = Workspace.CanPaste();
            else if (name == CutCommand.Name)
                e.CanExecute = Workspace.CanCut();
            else if (name == RenameCommand.Name)
                e.CanExecute = Workspace.CanRename();
            else if (name == SaveAsCommand.Name)
                e.CanExecute = Workspace.CanSaveTableAs();
            else if (name == PrintCommand.Name)
                e.CanExecute = Workspace.CanPrint();
            else if (name == SelectAllCommand.Name)
                e.CanExecute = Workspace.CanSelectAll();
            else if (name == HelpContentsCommand.Name)
                e.CanExecute = Workspace.CanShowHelpContents();
            else if (name == DeleteKeyCommand.Name)
                e.CanExecute = GetSelection().CanDeleteSelected();
            else if (name == GoToCommand.Name)
                e.CanExecute = Workspace.CanGoTo();
            else if (name == SearchCommand.Name)
                e.CanExecute = Workspace.CanSearch();
            else if (name == ExportCommand.Name)
                e.CanExecute = Workspace.IsWireframeVisible();
            else if (name == OptionsCommand.Name)
                e.CanExecute = Workspace.CanShowOptions();
            else
                e.CanExecute = true;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Runs in four stages: commit edits for the two save commands, commit edits for the
            // run commands, ask the session whether it may leave, then dispatch by name. An early
            // return in any stage skips the dispatch and the trailing status refresh.
            string name = ((RoutedCommand)e.Command).Name;

            // These two names are the ones dispatched to SaveProject(false) and SaveProject(true)
            // below. An open editor or pending session edits are committed first, so the saved
            // file holds them. A failed commit aborts the save.
            if (HelperUtil.IsOneOf(name, new object[] { StringLookup.GetString(1634093666), StringLookup.GetString(1634093657) }))
            {
                if (GetSession().HasActiveEditor())
                {
                    // The third argument is the selected module's AutoRun flag. This line assumes
                    // a project with a selected module exists when saving.
                    if (!GetSession().GetActiveEditor().TryApply(false, false, GetSelectedModule().AutoRun))
                    {
                        return;
                    }
                }
                else if (!GetSession().ApplyEdits())
                {
                    return;
                }
            }

            // Because && binds tighter than ||, this reads Refresh or RunAll, or RunModel while
            // AutoRun is off. For example, RunModel with AutoRun true skips this commit, since
            // ToggleAutoRun will only switch auto-run off.
            if (HelperUtil.IsOneOf(name, new object[] { RefreshCommand.Name, RunAllCommand.Name }) || name == RunModelCommand.Name && !GetSelectedModule().AutoRun)
            {
                if (GetSession().HasActiveEditor() && !GetSession().GetActiveEditor().TryApply(true, false, false))
                {
                    return;
                }

                if (GetSession().HasEdits() && !GetSession().ApplyEdits())
                {
                    return;
                }
            }

            // Commands on this list run without asking the session whether it may leave. Every
            // other command asks, and an explicit false answer stops it.
            if (!HelperUtil.IsOneOf(name, new object[] { AboutCommand.Name, UndoCommand.Name, RedoCommand.Name, DeleteCommand.Name, PasteCommand.Name, SelectAllCommand.Name, HelpContentsCommand.Name, CopyCommand.Name, RunModelCommand.Name, ContextHelpCommand.Name, HelpCommand.Name, ValidateCommand.Name }))
            {
                // For these commands ConfirmLeave is called with force=true. The rest pass false.
                // Both values feed the same nullable answer check.
                bool force = HelperUtil.IsOneOf(name, new object[] { PreviousStepCommand.Name, FitColumnsCommand.Name, EditParametersCommand.Name, ResetCommand.Name, ShowLogCommand.Name, CheckUpdatesCommand.Name, ExportCommand.Name });
                bool? canLeave = GetSession().ConfirmLeave(force);
                if (canLeave == false)
                {
                    return;
                }
            }

            // Clears the session's pending-edit flag after the confirmations, so the dispatched
            // action starts from a committed state.
            GetSession().SetEditPending(false);

            // Dispatch goes by name, and several branches do something other than the field name
            // suggests. PreviousStepCommand generates documentation, ResetCommand publishes,
            // CloseEditorCommand edits the thumbnail, ToggleToolbarCommand opens the catalog,
            // ShowStatusCommand opens license deactivation, ValidateCommand shows a tutorial,
            // CheckUpdatesCommand opens the print service, ShowLogCommand opens project settings,
            // and ExportCommand hides the wireframe. Trace a command through this chain, not by
            // its field name.
            if (name == StringLookup.GetString(1634093642))
                NewProject(true);
            else if (name == StringLookup.GetString(1634115367))
                OpenProject();
            else if (name == StringLookup.GetString(1634093666))
                SaveProject(false);
            else if (name == StringLookup.GetString(1634093657))
                SaveProject(true);
            else if (name == RunModelCommand.Name)
                ToggleAutoRun();
            else if (name == RefreshCommand.Name)
                RunModule(false);
            else if (name == RunAllCommand.Name)
                RunModule(true);
            else if (name == ApplyChangesCommand.Name)
                Workspace.ApplyChanges();
            else if (name == EditParametersCommand.Name)
                ModuleParameterService.EditParameters();
            else if (name == FitColumnsCommand.Name)
                ProjectLauncher.Launch((Window)null);
            else if (name == PreviousStepCommand.Name)
                GenerateDocumentation();
            else if (name == ResetCommand.Name)
                PublishProject();
            else if (name == OpenEditorCommand.Name)
                LaunchProject();
            else if (name == CloseEditorCommand.Name)
                EditThumbnail();
            else if (name == ToggleToolbarCommand.Name)
                OpenCatalog();
            else if (name == DeleteCommand.Name)
                Workspace.Delete();
            else if (name == DuplicateCommand.Name)
            {
                // In script mode, duplicate, merge and their "all" variants go to the script
                // editor instead of the workspace. The same check is repeated in the next three
                // branches.
                if (Workspace.IsScriptMode())
                    Workspace.GetScriptEditor().Duplicate(false, false);
                else
                    Workspace.Duplicate(false, false);
            }
            else if (name == DuplicateAllCommand.Name)
            {
                if (Workspace.IsScriptMode())
                    Workspace.GetScriptEditor().Duplicate(true, true);
                else
                    Workspace.Duplicate(true, true);
            }
            else if (name == DeleteAllCommand.Name)
                Workspace.DeleteAll(false);
            else if (name == MoveUpCommand.Name)
                Workspace.MoveUp();
            else if (name == MergeCommand.Name)
            {
                if (Workspace.IsScriptMode())
                    Workspace.GetScriptEditor().Merge();
                else
                    Workspace.Merge();
            }
            else if (name == MergeAllCommand.Name)
            {
                if (Workspace.IsScriptMode())
                    Workspace.GetScriptEditor().MergeAll();
                else
                    Workspace.MergeAll(true);
            }
            else if (name == ShowMenuCommand.Name)
                ShowQuickMenu();
            else if (name == CopyCommand.Name)
                Workspace.GetSelectedTableView().FitColumns();
            else if (name == BoldCommand.Name)
                Workspace.AddTable(default(Point?), false, false);
            else if (name == BoldItalicCommand.Name)
                Workspace.AddTable(default(Point?), true, true);
            else if (name == NewTableCommand.Name)
                ShowWorkTab();
            else if (name == QuitCommand.Name)
                Workspace.Quit(true);
            else if (name == PasteCommand.Name)
                Workspace.Paste();
            else if (name == CutCommand.Name)
                Workspace.Cut();
            else if (name == RenameCommand.Name)
                Workspace.Rename();
            else if (name == SaveAsCommand.Name)
                Workspace.SaveTableAs();
            else if (name == PrintCommand.Name)
                Workspace.Print();
            else if (name == ItalicCommand.Name)
                GetNavigator().SetItalic(true);
            else if (name == ZoomInCommand.Name)
                GetNavigator().ZoomIn();
            else if (name == UndoCommand.Name)
                Undo();
            else if (name == RedoCommand.Name)
                Redo();
            else if (name == SelectAllCommand.Name)
                Workspace.SelectAll();
            else if (name == HelpContentsCommand.Name)
                Workspace.ShowHelpContents();
            else if (name == ImportCommand.Name)
                Workspace.GetScriptEditor().Import(default(Point?));
            else if (name == ImportDatasetCommand.Name)
                GetSelection().Import(default(Point?));
            else if (name == CancelCalculationCommand.Name)
                GetSession().CancelCalculation();
            else if (name == DeleteKeyCommand.Name)
                GetSelection().DeleteSelected();
            else if (name == ZoomFitCommand.Name)
                GetSelection().ZoomToFit();
            else if (name == ShowGridCommand.Name)
                GridSettingsDialog.Show(Workspace);
            else if (name == CopyTableCommand.Name)
                Workspace.GetSelectedTableView().Copy();
            else if (name == ShowStatusCommand.Name)
                LicenseDeactivationService.Show();
            else if (name == AboutCommand.Name)
                Close();
            else if (name == HelpCommand.Name)
                AppServices.ShowHelp();
            else if (name == ContextHelpCommand.Name)
                AppServices.ShowContextHelp();
            else if (name == ValidateCommand.Name)
                ShowTutorial();
            else if (name == CheckUpdatesCommand.Name)
                OpenPrintService();
            else if (name == ShowLogCommand.Name)
                ShowProjectSettings();
            else if (name == GoToCommand.Name)
                Workspace.GoTo();
            else if (name == SearchCommand.Name)
                Workspace.Search();
            else if (name == ExportCommand.Name)
                Workspace.HideWireFrame(false);
            else if (name == OptionsCommand.Name)
                Workspace.ShowOptions();
            else if (name == ToggleFilterCommand.Name)
                FilterPanel.Toggle();

            // Forces WPF to re-run CanExecute for every command, because the dispatched action may
            // have changed what is possible. UpdateStatusBar(false) then refreshes the labels
            // without recounting issues.
            CommandManager.InvalidateRequerySuggested();
            UpdateStatusBar(false);
        }

        public void UpdateCommandState()
        {
            if (GetSelectedModule() != null)
            {
                // The summary icon shows which of two images applies, chosen by the selected
                // module's AutoRun flag. It is left unchanged when there is no selected module.
                SummaryIcon.Image = GetSelectedModule().AutoRun ? LabelProvider.GetImage(StringLookup.GetString(1634093750)) : LabelProvider.GetImage(StringLookup.GetString(1634093632));
            }

            // The Delete key belongs to exactly one command at a time: DeleteKeyCommand (delete
            // selected items) in execution mode, DeleteCommand (workspace delete) otherwise. The
            // Count checks keep repeated calls from adding a second gesture. For example, in
            // execution mode with DeleteCommand at 1 gesture, it drops to 0 and DeleteKeyCommand
            // goes from 0 to 1.
            if (Workspace.IsExecutionMode())
            {
                if (DeleteCommand.InputGestures.Count == 1)
                {
                    DeleteCommand.InputGestures.RemoveAt(0);
                }
                if (DeleteKeyCommand.InputGestures.Count == 0)
                {
                    DeleteKeyCommand.InputGestures.Add(new KeyGesture(Key.Delete));
                }
            }
            else
            {
                if (DeleteKeyCommand.InputGestures.Count == 1)
                {
                    DeleteKeyCommand.InputGestures.RemoveAt(0);
                }
                if (DeleteCommand.InputGestures.Count == 0)
                {
                    DeleteCommand.InputGestures.Add(new KeyGesture(Key.Delete));
                }
            }

            // FullscreenToggle is shown only when the license mode is not Lease and the current
            // license is an evaluation or restricted one.
            WpfUtil.SetVisibility(AppServices.GetSettings().LicenseMode != LicenseMode.Lease && (LicenseManager.GetCurrent().IsEvaluation() || LicenseManager.GetCurrent().IsRestricted()), new UIElement[] { FullscreenToggle });
        }

        #endregion

        #region Modes

        /// <summary>
        /// Selects the script tab, then flags script mode, then refreshes command state, status bar
        /// and session. Keyboard shortcuts stay suspended until LeaveScriptMode. A second call
        /// while already in script mode does nothing.
        /// </summary>
        public void EnterScriptMode()
        {
            if (Workspace.IsScriptMode())
            {
                return;
            }

            // The tab is selected before the mode flag is set, which is the reverse of
            // LeaveScriptMode, where the flag is cleared before the work tab is selected.
            MainTabs.SelectedItem = ScriptTab;
            Workspace.SetScriptMode(true);
            UpdateCommandState();
            UpdateStatusBar(false);
            GetSession().Refresh();
            KeyboardShortcuts.Suspend();
        }

        public void LeaveScriptMode()
        {
            if (!Workspace.IsScriptMode())
            {
                return;
            }

            // Clearing the mode returns the user to the work tab and resumes the shortcuts that
            // EnterScriptMode suspended.
            Workspace.SetScriptMode(false);
            MainTabs.SelectedItem = WorkTab;
            UpdateCommandState();
            UpdateStatusBar(false);
            GetSession().Refresh();
            KeyboardShortcuts.Resume();
        }

        /// <summary>
        /// Mirrors EnterScriptMode for execution mode. UpdateCommandState then hands the Delete key
        /// to DeleteKeyCommand.
        /// </summary>
        public void EnterExecutionMode()
        {
            if (Workspace.IsExecutionMode())
            {
                return;
            }

            Workspace.SetExecutionMode(true);
            MainTabs.SelectedItem = ExecutionTab;
            UpdateCommandState();
            UpdateStatusBar(false);
            GetSession().Refresh();
            KeyboardShortcuts.Suspend();
        }

        public void LeaveExecutionMode()
        {
            if (!Workspace.IsExecutionMode())
            {
                return;
            }

            // Leaving execution mode hands the Delete key back to DeleteCommand in
            // UpdateCommandState and resumes shortcuts.
            Workspace.SetExecutionMode(false);
            MainTabs.SelectedItem = WorkTab;
            UpdateCommandState();
            UpdateStatusBar(false);
            GetSession().Refresh();
            KeyboardShortcuts.Resume();
        }

        /// <summary>
        /// Hides every working tab and shows only StartupTab. HideStartupTab undoes the tab
        /// visibility but leaves the toolbar icons as this method set them.
        /// </summary>
        public void ShowStartupTab()
        {
            WpfUtil.SetVisibility(false, new UIElement[] { EditTab, WorkTab, ResultsTab, ReportTab, ScriptTab, ExecutionTab });
            WpfUtil.SetVisibility(true, new UIElement[] { StartupTab });
            MainTabs.SelectedItem = StartupTab;
            // The borders and toolbar icons stay visible only when the active view is a
            // WorkspaceTableControl.
            WpfUtil.SetVisibility(Workspace.GetActiveView() is WorkspaceTableControl, new UIElement[] { LeftBorder, RightBorder, TopBorder, HelpIcon, ExportIcon, ImportIcon, ThumbnailToggle, PrintIcon, SearchIcon });
        }

        public void HideStartupTab()
        {
            WpfUtil.SetVisibility(true, new UIElement[] { EditTab, WorkTab, ResultsTab, ReportTab, ScriptTab, ExecutionTab });
            WpfUtil.SetVisibility(false, new UIElement[] { StartupTab });
            MainTabs.SelectedItem = WorkTab;
            KeyboardShortcuts.Refresh();
        }

        private void ThumbnailToggle_Checked(object sender, RoutedEventArgs e)
        {
            // With a restricted license the toggle is reset to unchecked and an information dialog
            // appears. Resetting raises Unchecked, which does nothing under a restricted license,
            // so the thumbnails stay as they were.
            if (LicenseManager.GetCurrent().IsRestricted())
            {
                ThumbnailToggle.IsChecked = false;
                Dialogs.ShowInformation(LocalizeExtension.Localize(this, StringLookup.GetString(1634093735)), this);
                return;
            }

            Workspace.Thumbnails.SetVisible(true);
            Workspace.Thumbnails.GetView().Refresh();
        }

        private void ThumbnailToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            // Under a restricted license the Checked handler has already refused to show
            // thumbnails, so there is nothing to hide here.
            if (!LicenseManager.GetCurrent().IsRestricted())
            {
                Workspace.Thumbnails.SetVisible(false);
            }
        }

        public void SyncThumbnailToggle()
        {
            // The handlers are detached while IsChecked is set from Workspace.Thumbnails, so this
            // sync neither triggers the restricted-license dialog nor calls SetVisible again.
            ThumbnailToggle.Checked -= new RoutedEventHandler(ThumbnailToggle_Checked);
            ThumbnailToggle.Unchecked -= new RoutedEventHandler(ThumbnailToggle_Unchecked);
            ThumbnailToggle.IsChecked = Workspace.Thumbnails.IsVisible();
            ThumbnailToggle.Checked += new RoutedEventHandler(ThumbnailToggle_Checked);
            ThumbnailToggle.Unchecked += new RoutedEventHandler(ThumbnailToggle_Unchecked);
        }

        public bool IsCatalogOpen()
        {
            return isCatalogOpen;
        }

        private void SetCatalogOpen(bool isOpen)
        {
            isCatalogOpen = isOpen;
        }

        /// <summary>
        /// Replaces the working tabs and the workspace with BusyTab and loads a catalog item into
        /// the execution view. ModeGuard.TryEnter must succeed first. A second call while the
        /// catalog is open returns at once.
        /// </summary>
        public void OpenCatalog()
        {
            if (IsCatalogOpen())
            {
                return;
            }

            CatalogSession catalogSession;
            if (!ModeGuard.TryEnter(out catalogSession, this))
            {
                return;
            }

            WpfUtil.SetVisibility(false, new UIElement[] { EditTab, WorkTab, ResultsTab, ReportTab, ScriptTab, ExecutionTab, Workspace });
            WpfUtil.SetVisibility(true, new UIElement[] { BusyTab });
            SetCatalogOpen(true);
            // Uses the same row heights as ExpandHome: the top row takes all space and the other
            // two rows collapse to zero. isCatalogOpen and isHomeExpanded are tracked separately
            // although both change these rows.
            TopRowDefinition.Height = new GridLength(1d, GridUnitType.Star);
            MiddleRowDefinition.Height = new GridLength(0d);
            BottomRowDefinition.Height = new GridLength(0d);
            MainTabs.SelectedItem = BusyTab;
            ExecutionView.LoadCatalogItem();
        }

        public void CloseCatalog()
        {
            if (!IsCatalogOpen())
            {
                return;
            }

            WpfUtil.SetVisibility(true, new UIElement[] { EditTab, WorkTab, ResultsTab, ReportTab, ScriptTab, ExecutionTab, Workspace });
            WpfUtil.SetVisibility(false, new UIElement[] { BusyTab });
            SetCatalogOpen(false);
            // Restores the layout that CollapseHome also sets: a 100-pixel top row, a star-sized
            // middle row and an auto bottom row.
            TopRowDefinition.Height = new GridLength(100d);
            MiddleRowDefinition.Height = new GridLength(1d, GridUnitType.Star);
            BottomRowDefinition.Height = GridLength.Auto;
            MainTabs.SelectedItem = WorkTab;
        }

        private void Workspace_FileDropped(object sender, FileDropEventArgs e)
        {
            OpenDroppedFile(e.GetFilePath(), e.Location);
        }

        /// <summary>
        /// A workspace selection change can change the status bar items, the CanExecute answers and
        /// which Delete gesture applies, so all three are refreshed.
        /// </summary>
        private void Workspace_SelectionChanged(object sender, EventArgs e)
        {
            UpdateStatusBar(false);
            UpdateCommandState();
            KeyboardShortcuts.Update();
        }

        private void Workspace_EditingStarted(object sender, EventArgs e)
        {
            KeyboardShortcuts.Suspend();
        }

        private void Workspace_EditingEnded(object sender, EventArgs e)
        {
            // Shortcuts stay suspended after an edit when the edit, execution or script tab is
            // selected, matching where MainTabs_CurrentChanging also keeps them suspended.
            if (!HelperUtil.IsOneOf(MainTabs.SelectedItem, new object[] { EditTab, ExecutionTab, ScriptTab }))
            {
                KeyboardShortcuts.Resume();
            }
        }

        private void MainTabs_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
            // Changes raised before the tab containers exist, during startup, are let through
            // without any confirmation.
            if (MainTabs.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            // SelectedItem already holds the tab being switched to while the collection view's
            // current item is still the old one. The revert below relies on this.
            TabItem newTab = (TabItem)MainTabs.SelectedItem;
            // EndEdit runs even when ConfirmLeave has already said no, because both are evaluated
            // before the check.
            bool? canLeave = GetSession().ConfirmLeave(true);
            bool editEnded = Workspace.EndEdit();

            // On a refusal the change is cancelled and the selection is put back on the current
            // item. Refresh and FocusSelectedItem then make the tab strip show and focus the old
            // tab again.
            if (canLeave == false || !editEnded)
            {
                e.Cancel = true;
                MainTabs.SelectedItem = MainTabs.Items.CurrentItem;
                MainTabs.Items.Refresh();
                WpfUtil.FocusSelectedItem(MainTabs);
                return;
            }

            // Selecting the edit tab expands home over the workspace. Any other tab collapses it
            // without forcing the work tab.
            MainTabs.SelectedItem = newTab;
            ((TabItem)MainTabs.SelectedItem).Focus();

            if (newTab == EditTab)
            {
                ExpandHome();
            }
            else
            {
                CollapseHome(false);
            }

            // Each mode flag is read just before it is set from the new tab, so the check below
            // knows whether script or execution mode actually changed.
            bool wasExecutionMode = Workspace.IsExecutionMode();
            Workspace.SetExecutionMode(newTab == ExecutionTab);
            bool wasScriptMode = Workspace.IsScriptMode();
            Workspace.SetScriptMode(newTab == ScriptTab);
            UpdateCommandState();

            // The status bar and session are refreshed only when a mode changed and a project is
            // loaded.
            if ((Workspace.IsScriptMode() != wasScriptMode || Workspace.IsExecutionMode() != wasExecutionMode) && GetProject() != null)
            {
                UpdateStatusBar(false);
                GetSession().Refresh();
            }

            // Shortcuts stay suspended in execution mode, script mode and while home is expanded,
            // and resume everywhere else.
            if (Workspace.IsExecutionMode() || Workspace.IsScriptMode() || IsHomeExpanded())
            {
                KeyboardShortcuts.Suspend();
                return;
            }

            KeyboardShortcuts.Resume();
        }

        /// <summary>
        /// The work tab is reachable only outside script and execution mode, which is also
        /// NewTableCommand's CanExecute.
        /// </summary>
        private bool CanShowWorkTab()
        {
            return !Workspace.IsScriptMode() && !Workspace.IsExecutionMode();
        }

        private void ShowWorkTab()
        {
            if (!CanShowWorkTab())
            {
                return;
            }

            // The wireframe is hidden first so the model editor activated on the work tab is not
            // covered by it.
            Workspace.HideWireFrame(false);
            MainTabs.SelectedItem = WorkTab;
            ModelEditorView.Activate();
        }

        #endregion

        #region Project

        /// <summary>
        /// Gets the project
        /// </summary>
        /// <returns></returns>
        public Project GetProject()
        {
            return project;
        }

        /// <summary>
        /// Keeps the navigator's project in step with this field. Assign the project only through
        /// here so both agree.
        /// </summary>
        public void SetProject(Project project)
        {
            this.project = project;
            GetNavigator().SetProject(this.project);
        }

        public Module GetSelectedModule()
        {
            return project?.SelectedModule;
        }

        /// <summary>
        /// Does nothing when no project is loaded or the module is already selected, so the
        /// navigator is not re-notified for the same module.
        /// </summary>
        public void SelectModule(Module module)
        {
            if (project != null && project.SelectedModule != module)
            {
                project.SelectedModule = module;
                GetNavigator().SelectModule(module);
            }
        }

        /// <summary>
        /// Asks to save first and gives up if the user cancels. AutoRun is stopped for the outgoing
        /// module before the new, empty project replaces it.
        /// </summary>
        public void NewProject(bool selectWorkTab)
        {
            if (!ConfirmSaveChanges())
            {
                return;
            }

            DialogService2.LogNewProject();

            if (GetSelectedModule() != null && GetSelectedModule().AutoRun)
            {
                AutoRunner.Stop();
            }

            // Every project created or loaded here gets the application's data type map.
            // LoadProject sets it after reading the file.
            Project newProject = new Project() { DataTypesMap = AppServices.GetDataTypesMap() };
            SetProject(newProject);
            OnProjectLoaded(selectWorkTab);
        }

        public bool OpenProject()
        {
            if (!ConfirmSaveChanges())
            {
                return false;
            }

            // A null path means the dialog was cancelled and the method returns false. The save
            // prompt has already run, so LoadProject is told not to ask again.
            string filePath = FileDialogs.ShowOpenFileDialog(LocalizeExtension.Localize(this, StringLookup.GetString(1634093785)), StringLookup.GetString(1634112189), StringLookup.GetString(1634112174), null, true, this);
            return filePath != null && LoadProject(filePath, false);
        }

        public bool SaveProject(bool saveAs)
        {
            try
            {
                int projectVersion;
                // The version check runs only when OriginalVersion parses as an integer. For
                // example, a project from version 3 saved under version 5 asks ConfirmUpgrade, and
                // a refusal aborts the save. A current version string that is not an integer
                // throws and ends in the error dialog below.
                if (int.TryParse(GetProject().OriginalVersion, out projectVersion))
                {
                    int currentVersion = int.Parse(ContractsUtil.GetProjectVersion());
                    if (projectVersion < currentVersion && !VersionChecker.ConfirmUpgrade(new Version(GetProject().AppVersion), WpfUtil.GetApplicationVersion(), this))
                    {
                        return false;
                    }
                }

                string filePath = null;
                // The stored path is reused unless saveAs is set or the project has never been
                // saved. Otherwise the save dialog supplies the path, with the current path as its
                // starting value.
                if (!saveAs && !string.IsNullOrEmpty(GetProject().FilePath))
                {
                    filePath = GetProject().FilePath;
                }
                else
                {
                    filePath = FileDialogs.ShowSaveFileDialog(StringLookup.GetString(1634093772), StringLookup.GetString(1634112189), StringLookup.GetString(1634112174), GetProject().FilePath, true, this);
                }

                if (filePath == null)
                {
                    return false;
                }

                DialogService2.LogSave(GetProject(), filePath, saveAs);
                // The wait cursor is cleared both after a successful save and in the catch block,
                // so a failed save does not leave it stuck.
                Mouse.OverrideCursor = Cursors.Wait;
                GetProject().SaveFile(filePath);
                Mouse.OverrideCursor = null;
                // IsChanged is cleared only after SaveFile returns. A thrown save leaves the
                // project marked as changed.
                GetProject().IsChanged = false;
                AppServices.GetRecentFiles().Add(filePath);
                UpdateTitle();
                GetSession().Refresh();
                return true;
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = null;
                DialogService2.LogException(exception, null);
                Dialogs.ShowError(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634093878)), exception.Message), this);
                return false;
            }
        }

        /// <summary>
        /// Returns true when there is nothing to save or the user answers No. It returns the save
        /// result when the user answers Yes. A Cancel, read as a null answer, returns false and
        /// callers abort.
        /// </summary>
        private bool ConfirmSaveChanges()
        {
            if (GetProject() == null)
            {
                return true;
            }

            if (!GetProject().IsChanged)
            {
                return true;
            }

            bool? answer = Dialogs.AskYesNoCancel(LocalizeExtension.Localize(this, StringLookup.GetString(1634093948)), this);
            if (answer == true)
            {
                return SaveProject(false);
            }

            if (answer == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the file into a fresh Project and installs it only after the read succeeds. On any
        /// exception the current project is still replaced, by an empty one, and the file is
        /// removed from the recent list.
        /// </summary>
        public bool LoadProject(string filePath, bool confirmSave)
        {
            try
            {
                // Callers that have already asked to save pass confirmSave=false to avoid a second
                // prompt.
                if (confirmSave && !ConfirmSaveChanges())
                {
                    return false;
                }

                if (GetSelectedModule() != null && GetSelectedModule().AutoRun)
                {
                    AutoRunner.Stop();
                }

                Mouse.OverrideCursor = Cursors.Wait;
                DialogService2.LogOpen(filePath);

                // ReadFile returns warnings instead of throwing for recoverable problems. They are
                // shown only after the project is installed and the cursor reset.
                Project loadedProject = new Project();
                List<string> warnings = loadedProject.ReadFile(filePath, true);
                // The data type map is set after reading, so it replaces whatever the file reader
                // left there. The uncalculated-action count is computed from the start module.
                loadedProject.DataTypesMap = AppServices.GetDataTypesMap();
                loadedProject.UpdateUncalculatedActionCounter(loadedProject.StartModule);
                SetProject(loadedProject);

                AppServices.GetRecentFiles().Add(filePath);
                OnProjectLoaded(true);
                Mouse.OverrideCursor = null;

                if (!CollectionUtil.IsListNullOrEmpty(warnings))
                {
                    LoadWarningsWindow.Show(warnings, this);
                }

                return true;
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = null;
                DialogService2.LogException(exception, null);
                // A file that fails to load is dropped from the recent files list, so the menu
                // does not keep offering it.
                AppServices.GetRecentFiles().Remove(filePath);
                Dialogs.ShowError(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634094001)), exception.Message), this);
                // After a failure the window is left holding a new empty project, not the one that
                // was open before, and the home state is not collapsed.
                SetProject(new Project() { DataTypesMap = AppServices.GetDataTypesMap() });
                OnProjectLoaded(false);
                return false;
            }
        }

        /// <summary>
        /// Resets per-project state: script editor, undo history, keyboard shortcuts and connector
        /// defaults. It then refreshes title, command state, status bar and session. It must run
        /// after SetProject, since these read GetProject().
        /// </summary>
        private void OnProjectLoaded(bool selectWorkTab)
        {
            Workspace.HideWireFrame(false);
            // Undo is cleared here because undo items refer to the previous project's objects.
            Workspace.GetScriptEditor().Reset();
            UndoManager.Clear();
            KeyboardShortcuts.Reset();
            ConnectorDefaults.Reset();
            UpdateTitle();
            UpdateCommandState();
            Workspace.StatusTracker.Track(Workspace.GetSelectedTableView());
            UpdateStatusBar(false);
            GetSession().SetEditPending(false);
            GetSession().Refresh();

            // The script editor was reset above, so in script mode it is reloaded to show the new
            // project's script.
            if (Workspace.IsScriptMode())
            {
                Workspace.GetScriptEditor().Reload();
            }

            if (selectWorkTab)
            {
                CollapseHome(true);
            }
        }

        public void OpenFromServer()
        {
            // UiGuard.Run wraps the picker and load. LoadProject is asked to confirm saving,
            // because nothing before it has done so.
            UiGuard.Run(() =>
            {
                string filePath = ServerProjectPicker.PickProject();
                if (!string.IsNullOrEmpty(filePath))
                {
                    LoadProject(filePath, true);
                }
            }, true, null);
        }

        public void ApplyInputState(string moduleName, Morph.CSContracts.InputState.InputState inputState)
        {
            // Looks the module up by its key. A missing module shows an error naming it in quotes
            // and changes nothing.
            Module module = ((XmlPersistableKeyedCollection<string, Module>)GetProject().Modules).FindByKey(moduleName);
            if (module != null)
            {
                GetNavigator().SelectModule(module);
                // With a null input state the module is only selected. Otherwise its parameters go
                // through ApplyInputParameters, including the confirmation window and the
                // recalculation.
                if (inputState != null)
                {
                    ApplyInputParameters(module, inputState.Parameters);
                    return;
                }
            }
            else
            {
                Dialogs.ShowError(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634094076)), StringUtil.InDoubleQuotes(moduleName)), this);
            }
        }

        /// <summary>
        /// Drops never count as startup, so a dropped project still asks to save the current one,
        /// and the drop position is passed on for placing an import action.
        /// </summary>
        public void OpenDroppedFile(string filePath, Point? location)
        {
            DialogService2.LogFileDrop(filePath);
            OpenFile(filePath, false, location, null);
        }

        private void LoadStartupProject()
        {
            // A project file on the command line is opened as a startup file, and
            // ApplyStartupInputState runs only if that load succeeds. Without one, an empty
            // project is created and the home layout is left as it is.
            if (AppServices.GetCommandLine().HasProjectFile() && !string.IsNullOrEmpty(AppServices.GetCommandLine().GetProjectFile()))
            {
                CollapseHome(true);
                OpenFile(AppServices.GetCommandLine().GetProjectFile(), true, default(Point?), new System.Action(ApplyStartupInputState));
                return;
            }

            NewProject(false);
        }

        private void ApplyStartupInputState()
        {
            // Without an input state file on the command line nothing happens, and the project
            // stays at the module OpenFile selected.
            if (string.IsNullOrEmpty(AppServices.GetCommandLine().GetInputStateFile()))
            {
                return;
            }

            try
            {
                Morph.CSContracts.InputState.InputState inputState = new Morph.CSContracts.InputState.InputState();
                inputState.ReadFile(AppServices.GetCommandLine().GetInputStateFile());

                // Defaults to the project's start module. A named module must exist or an error is
                // shown and the method returns, skipping the parameters and leaving the input
                // state file in place.
                Module module = GetProject().StartModule;
                if (!string.IsNullOrEmpty(inputState.ModuleName))
                {
                    module = ((XmlPersistableKeyedCollection<string, Module>)GetProject().Modules).FindByKey(inputState.ModuleName);
                    if (module == null)
                    {
                        Dialogs.ShowError(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634094076)), StringUtil.InDoubleQuotes(inputState.ModuleName)), this);
                        return;
                    }
                    GetNavigator().SelectModule(module);

                    if (!string.IsNullOrEmpty(inputState.ModelObjectName))
                    {
                        ModelObject modelObject = module.ModelObjects.FindByKey(inputState.ModelObjectName);
                        Workspace.SelectModelObject(modelObject);

                        // Only a Table can have an action selected, and the position must fall
                        // from 0 to Actions.Count - 1 inclusive. For example, with 3 actions,
                        // positions 0 to 2 select an action, while 3 or more, or a non-table
                        // object, are ignored.
                        if (inputState.ActionPosition > -1)
                        {
                            Table table = modelObject as Table;
                            if (table != null && NumberUtil.IsBetween<int>(inputState.ActionPosition, 0, ((ModelObject)table).Actions.Count - 1, true, true))
                            {
                                Workspace.SelectAction(((ModelObject)table).Actions[inputState.ActionPosition], true);
                            }
                        }
                    }
                }
                else
                {
                    GetNavigator().SelectModule(module);
                }

                ApplyInputParameters(module, inputState.Parameters);
                // The input state file is deleted only after its parameters have been handled. A
                // failure before this point leaves it on disk.
                FileSystemUtil.DeleteTempFileIfExists(AppServices.GetCommandLine().GetInputStateFile(), true);
            }
            catch (Exception exception)
            {
                DialogService2.LogException(exception, null);
                Dialogs.ShowError(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634094040)), exception.Message), this);
            }
        }

        private void ApplyInputParameters(Module module, InputParameterCollection inputParameters)
        {
            // An empty collection returns before the recalculation at the end, so nothing is
            // recomputed.
            if (!inputParameters.Any())
            {
                return;
            }

            // Changes go into a clone, so the module's own parameters are untouched unless the
            // picker window confirms.
            ParameterCollection moduleParameters = module.Parameters.Clone();
            StringBuilder errors = new StringBuilder();
            List<ModuleEntry> changes = new List<ModuleEntry>();

            foreach (InputParameter inputParameter in inputParameters)
            {
                // Unknown names, calculated parameters and inputs without a result each add a line
                // to the error text instead of stopping the loop, so the user sees every problem
                // at once.
                ParameterBase parameter = moduleParameters.FindByName(inputParameter.Name);
                if (parameter == null)
                {
                    errors.AppendLine(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634093095)), ContractsUtil.ParameterName(inputParameter.Name)));
                }
                else if (parameter.IsCalculated)
                {
                    errors.AppendLine(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634093179)), ContractsUtil.ParameterName(inputParameter.Name)));
                }
                else if (inputParameter.Result != null)
                {
                    // The old value is captured before Deconstruct. The change is recorded even
                    // when Deconstruct threw, with whatever value the parameter holds afterwards,
                    // next to the error line.
                    string oldValue = parameter.Value;
                    try
                    {
                        parameter.Deconstruct(inputParameter.Result);
                    }
                    catch (Exception exception)
                    {
                        errors.AppendLine(exception.Message);
                    }
                    changes.Add(new ModuleEntry(parameter.Name, oldValue, parameter.Value));
                }
                else
                {
                    errors.AppendLine(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634093238)), inputParameter.Name));
                }
            }

            string errorText = errors.ToString();
            // Any error line blocks the whole set: the combined text is shown and nothing is
            // applied. Only an error-free set reaches the picker window.
            if (!string.IsNullOrEmpty(errorText))
            {
                Dialogs.ShowError(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634093197)), errorText), this);
            }
            else if (ModulePickerWindow.ShowModal(changes, module, this))
            {
                // The clone is applied only if ModulePickerWindow.ShowModal returns true.
                // Cancelling it discards every change.
                ModuleParameterService.Apply(module, moduleParameters);
            }

            // Recalculation runs whether the changes were applied, cancelled or rejected for
            // errors.
            GetSession().Recalculate();
        }

        /// <summary>
        /// Opens a project, a data file or a file that becomes an import action
        /// </summary>
        public async void OpenFile(string filePath, bool isStartup, Point? location, System.Action onProjectLoaded)
        {
            // The extension is compared in lower case. A path without an extension yields an empty
            // string and falls through to the import branch at the end.
            string extension = Path.GetExtension(filePath).ToLower();

            // This is the same extension string passed to the open and save dialogs. At startup
            // there is no user project to save, so the save prompt is skipped.
            if (extension == StringLookup.GetString(1634112189))
            {
                if (!isStartup && !ConfirmSaveChanges())
                {
                    return;
                }

                // A failed startup load falls back to a new project with the work tab selected.
                // The onProjectLoaded callback runs only after a successful load.
                if (!LoadProject(filePath, false))
                {
                    if (isStartup)
                    {
                        NewProject(true);
                    }
                    return;
                }

                onProjectLoaded?.Invoke();
                return;
            }

            // A data file is not loaded as a project. At startup an empty project is created first
            // so the window has something to show behind the viewer.
            if (extension == StringLookup.GetString(1634085033))
            {
                if (isStartup)
                {
                    NewProject(true);
                }

                // Scheduling on the current synchronization context runs the viewer on the calling
                // UI thread, not the thread pool. OpenFile returns to its caller at the await.
                await Task.Factory.StartNew(() => DataFileViewer.Open(filePath, this), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                return;
            }

            if (isStartup)
            {
                NewProject(true);
            }

            // Any other file becomes an import action in the work view, so script mode is left
            // first.
            LeaveScriptMode();

            // The action is built on the UI thread through the same scheduler. A null result means
            // no action could be made from the file, and nothing is added.
            ActionBase action = await Task.Factory.StartNew(() => ActionFactory.CreateFromFile(filePath, GetProject(), GetSelectedModule()), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            if (action != null)
            {
                // The new action is marked as edited and placed at the drop location, if any, with
                // the file name as its label.
                action.IsEdited = true;
                Workspace.AddAction(action, location, Path.GetFileName(filePath), false, isStartup);
            }
        }

        public void UpdateTitle()
        {
            string projectName = string.Empty;
            if (GetProject() != null)
            {
                // An unsaved project uses a placeholder string instead of a file name. A separator
                // string follows the name before the product name.
                projectName = (string.IsNullOrEmpty(GetProject().FileName) ? StringLookup.GetString(1634093265) : GetProject().FileName) + StringLookup.GetString(1634142134);
            }

            string licenseSuffix = LicenseManager.GetCurrent().GetTitleSuffix();
            // The separator before the license suffix is added only when the suffix is not empty,
            // so an empty suffix leaves no trailing separator.
            this.Title = projectName + WpfUtil.GetApplicationProductName() + (!string.IsNullOrEmpty(licenseSuffix) ? StringLookup.GetString(1634185350) : string.Empty) + licenseSuffix;
        }

        private void ToggleAutoRun()
        {
            // Flipping AutoRun marks the project changed and updates the summary icon through
            // UpdateCommandState before the runner is started or stopped.
            GetSelectedModule().AutoRun = !GetSelectedModule().AutoRun;
            GetProject().IsChanged = true;
            UpdateCommandState();

            if (GetSelectedModule().AutoRun)
            {
                AutoRunner.Start();
                return;
            }

            AutoRunner.Stop();
        }

        public void RunModule(bool runAll)
        {
            DialogService2.LogRun(GetSelectedModule().DisplayName, runAll);
            // The runAll flag comes from the command: Refresh passes false and RunAll passes true.
            AutoRunner.Run(GetSelectedModule(), runAll);
        }

        private void GenerateDocumentation()
        {
            UiGuard.Run(() =>
            {
                // A project that was never saved, or has unsaved changes, must be saved before
                // documentation is generated. Declining the prompt or a failed save stops here.
                if (string.IsNullOrEmpty(GetProject().FilePath) || GetProject().IsChanged)
                {
                    if (!Dialogs.Confirm(LocalizeExtension.Localize(this, StringLookup.GetString(1634092829)), this))
                    {
                        return;
                    }

                    if (!SaveProject(false))
                    {
                        return;
                    }
                }

                // DocumentationChecker.Check can stop generation. What it reports to the user is
                // decided inside it.
                if (!DocumentationChecker.Check(GetProject(), this))
                {
                    return;
                }

                DialogService2.LogDocumentation();

                try
                {
                    // Generate returns a target that Process.Start opens with its shell handler.
                    Process.Start(DocumentationGenerator.Generate(GetProject(), ConnectorRegistry.GetDocumentationFolder()));
                }
                catch (DocumentationException exception)
                {
                    // A DocumentationException's message is shown as is and not logged. Any other
                    // exception is logged and shown inside a localized wrapper.
                    Dialogs.ShowError(exception.Message, this);
                }
                catch (Exception exception)
                {
                    DialogService2.LogException(exception, null);
                    Dialogs.ShowError(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634092982)), exception.Message), this);
                }
            }, true, null);
        }

        public void EditThumbnail()
        {
            try
            {
                // The model is cloned before the dialog gets the live model, so the original
                // survives for comparison and for the undo item.
                Thumbnail originalThumbnail = GetProject().ThumbnailModel.Clone();
                Thumbnail editedThumbnail = ThumbnailDialog.Edit(GetProject().ThumbnailModel, this);

                // Nothing is recorded when the dialog is cancelled (null) or returns an equal
                // thumbnail, so a no-op edit adds no undo entry.
                if (editedThumbnail != null && !originalThumbnail.Equals(editedThumbnail))
                {
                    DialogService2.LogThumbnailChange();
                    // The undo item is pushed before the model changes and holds both the edited
                    // and the original thumbnail. The rendered image is rebuilt from the edited
                    // model.
                    UndoManager.Push(new ThumbnailUndoItem(editedThumbnail, originalThumbnail));
                    GetProject().ThumbnailModel = editedThumbnail;
                    GetProject().Thumbnail = ThumbnailRenderer.Render(editedThumbnail);
                }
            }
            catch (Exception exception)
            {
                AppServices.ReportError(exception, LocalizeExtension.Localize(this, StringLookup.GetString(1634093248)));
            }
        }

        private bool ProjectHasModelObjects()
        {
            return GetProject() != null && GetProject().HasModelObjects;
        }

        /// <summary>
        /// Uses the same condition as ProjectHasModelObjects: a loaded project with at least one
        /// model object.
        /// </summary>
        private bool CanLaunchProject()
        {
            return GetProject() != null && GetProject().HasModelObjects;
        }

        private void PublishProject()
        {
            // Publishing needs model objects, and an unsaved or changed project is saved first
            // after a confirmation, the same pattern GenerateDocumentation and LaunchProject use.
            if (!ProjectHasModelObjects())
            {
                return;
            }

            if (string.IsNullOrEmpty(GetProject().FilePath) || GetProject().IsChanged)
            {
                if (!Dialogs.Confirm(LocalizeExtension.Localize(this, StringLookup.GetString(1634093365)), this))
                {
                    return;
                }

                if (!SaveProject(false))
                {
                    return;
                }
            }

            UiGuard.Run(() => PublishProjectDialog.ShowPublishDialog(GetProject()), true, null);
        }

        public void ImportDataset()
        {
            // Home is collapsed before asking the session whether it may leave, so the work view
            // is showing even when the import is then abandoned.
            UiGuard.Run(() =>
            {
                CollapseHome(true);

                bool? canLeave = GetSession().ConfirmLeave(true);
                if (canLeave == false)
                {
                    return;
                }

                ImportSource source;
                string filePath;
                Morph.FSContracts.Dataset dataset;
                string datasetName;
                DataConnectorDefinition connector;
                bool useDefaultConnector;

                // ImportDialog fills only the outputs that match the chosen source, and a false
                // return means nothing is imported.
                if (ImportDialog.Show(GetSelectedModule(), out source, out filePath, out dataset, out datasetName, out connector, out useDefaultConnector))
                {
                    // A dataset source adds a table directly: an unnamed one when the name is
                    // empty, a named one otherwise. No import action is created.
                    if (source == ImportSource.Dataset)
                    {
                        if (string.IsNullOrEmpty(datasetName))
                        {
                            Workspace.AddTable(dataset);
                            return;
                        }

                        Workspace.AddNamedTable(datasetName, dataset);
                        return;
                    }

                    // A file source builds the action from the path alone. Any other source builds
                    // it from the connector, the default-connector flag and the path.
                    ImportDatasetAction action = source == ImportSource.File ? new ImportDatasetAction(filePath) : new ImportDatasetAction(useDefaultConnector, connector, filePath);
                    ((ActionBase)action).IsEdited = true;
                    Workspace.AddAction(action, default(Point?), Path.GetFileName(filePath), true, false);
                }
            }, true, null);
        }

        public void PickDataset()
        {
            // Collapsing again after the picker returns does nothing unless home was re-expanded
            // while the picker was open, because CollapseHome returns when home is already
            // collapsed.
            CollapseHome(true);

            bool? canLeave = GetSession().ConfirmLeave(true);
            if (canLeave == false)
            {
                return;
            }

            Morph.FSContracts.Dataset dataset = DatasetPicker.Pick(this);
            if (dataset != null)
            {
                CollapseHome(true);
                Workspace.AddTable(dataset);
            }
        }

        private void LaunchProject()
        {
            if (string.IsNullOrEmpty(GetProject().FilePath) || GetProject().IsChanged)
            {
                if (!Dialogs.Confirm(LocalizeExtension.Localize(this, StringLookup.GetString(1634093404)), this))
                {
                    return;
                }

                if (!SaveProject(false))
                {
                    return;
                }
            }

            // After the save check, the path is taken from AppServices.GetActiveProject() rather
            // than from this window's project field.
            RunCleanup.Run(AppServices.GetActiveProject().FilePath);
        }

        private void ShowTutorial()
        {
            DialogService2.LogCommand(StringLookup.GetString(1634093447));
            AppServices.GetTutorials().Show();
        }

        private void OpenPrintService()
        {
            PrintService.Show(null);
        }

        private void ShowProjectSettings()
        {
            ProjectSettingsDialog.Show(this);
        }

        private void ShowIssues(bool showWarnings)
        {
            // ShowIssues(false) is used by the error link and image, and ShowIssues(true) by the
            // warning link and image. The selected module, project and connectors are passed
            // along.
            LicenseRenewalService.Show(GetSelectedModule(), showWarnings, true, GetProject(), AppServices.GetConnectors(), (string)null);
        }

        private void ShowQuickMenu()
        {
            KeyboardShortcuts.ShowMenu(null);
        }

        #endregion

        #region Status Bar

        public void UpdateStatusBar(bool recount)
        {
            // Returns at once while no project is loaded, which is the case until
            // LoadStartupProject has run.
            if (GetProject() == null)
            {
                return;
            }

            string filePath = string.IsNullOrEmpty(GetProject().FilePath) ? StringLookup.GetString(1634093265) : GetProject().FilePath;
            // The path is trimmed to the text block's MaxWidth minus 20 pixels of margin. The full
            // path becomes the tooltip only when trimming changed it.
            FilePathText.Text = WpfUtil.GetTrimmedPath(filePath, FilePathText.MaxWidth - 20d, FilePathText.FontFamily, FilePathText.FontSize, FilePathText.Foreground);
            FilePathText.ToolTip = FilePathText.Text != filePath ? filePath : null;

            UpdateModuleStatus();
            UpdateServerStatus();

            // Two layouts exist. Outside execution mode the status bar describes the selected
            // table view and action. In execution mode it describes the selected canvas item's
            // title, position and size.
            if (!Workspace.IsExecutionMode())
            {
                // Selection position items belong to execution mode, and ObjectStatusItem is
                // collapsed here too, so the title-fit check below only applies in execution mode.
                WpfUtil.SetVisibility(false, new UIElement[] { SelectionStatusItem, SelectionSeparator, SelectionPositionItem, SelectionSeparatorTwo });
                WpfUtil.SetVisibility(false, new UIElement[] { ObjectStatusItem, ModuleSeparator });
                // The grid item, which shows the module's action count, appears only when no table
                // view is selected. The row item appears only when a grid row is selected.
                WpfUtil.SetVisibility(Workspace.GetSelectedTableView() == null, new UIElement[] { GridStatusItem, ObjectSeparator });
                WpfUtil.SetVisibility(Workspace.GetSelectedTableView() != null && Workspace.GetSelectedTableView().DataGrid.GetSelectedRowIndex() > -1, new UIElement[] { RowStatusItem, RowSeparator });
                WpfUtil.SetVisibility(Workspace.GetSelectedAction() != null && Workspace.GetSelectedAction().IsFirstInputCalculated, new UIElement[] { Input1StatusItem, ActionSeparator });
                // The second input is shown only for two-input actions whose second input is
                // calculated.
                WpfUtil.SetVisibility(Workspace.GetSelectedAction() != null && Workspace.GetSelectedAction().InputCount == 2 && Workspace.GetSelectedAction().IsSecondInputCalculated, new UIElement[] { Input2StatusItem, Input2Separator });
                WpfUtil.SetVisibility(Workspace.GetSelectedAction() != null && Workspace.GetSelectedAction().IsOutputValid, new UIElement[] { OutputStatusItem, OutputSeparator });
                WpfUtil.SetVisibility(Workspace.IsRowCountVisible() && Workspace.GetDisplayedDataset() != null, new UIElement[] { RowCountStatusItem });

                // Input and output labels are filled only for a selected action. With a table view
                // but no action, they keep their previous text while their visibility was already
                // cleared above.
                if (Workspace.GetSelectedTableView() != null)
                {
                    UpdateRowNumberStatus();
                    ObjectTitleText.Text = Workspace.GetSelectedTableView().Title;

                    if (Workspace.GetSelectedAction() != null)
                    {
                        if (Workspace.GetSelectedAction().IsFirstInputCalculated)
                        {
                            SetInputStatus(Input1Text, Input1Image, LocalizeExtension.Localize(this, StringLookup.GetString(1634093557)), Workspace.GetSelectedAction().FirstInput.Dataset.Width, Workspace.GetSelectedAction().FirstInput.Dataset.Length);
                        }

                        if (Workspace.GetSelectedAction().SecondInput != null && Workspace.GetSelectedAction().IsSecondInputCalculated)
                        {
                            SetInputStatus(Input2Text, Input2Image, LocalizeExtension.Localize(this, StringLookup.GetString(1634093531)), Workspace.GetSelectedAction().SecondInput.Dataset.Width, Workspace.GetSelectedAction().SecondInput.Dataset.Length);
                        }

                        SetOutputStatus(Workspace.GetSelectedAction());
                        UpdateRowCountStatus();
                    }
                }
                else
                {
                    // The action count shows the selected module's total number of actions.
                    ActionCountText.Text = GetSelectedModule().Actions.Count.ToString();
                    WpfUtil.SetToolTip(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634093518)), ActionCountText.Text), new FrameworkElement[] { GridImage, ActionCountText });
                }
            }
            else
            {
                // Execution mode hides all table and action items. The selection items show only
                // when an item is selected.
                WpfUtil.SetVisibility(false, new UIElement[] { RowStatusItem, RowSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { GridStatusItem, ObjectSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { Input1StatusItem, ActionSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { Input2StatusItem, Input2Separator });
                WpfUtil.SetVisibility(false, new UIElement[] { OutputStatusItem, OutputSeparator });
                WpfUtil.SetVisibility(GetSelection().GetSelectedItem() != null, new UIElement[] { SelectionStatusItem, SelectionSeparator, SelectionPositionItem, SelectionSeparatorTwo, ObjectStatusItem, ModuleSeparator });

                if (GetSelection().GetSelectedItem() != null)
                {
                    ObjectTitleText.Text = GetSelection().GetSelectedItem().DisplayName;
                    // Position and size use two format strings with the item's Left, Top and
                    // Width, Height as arguments.
                    SelectionText.Text = string.Format(StringLookup.GetString(1634092571), GetSelection().GetSelectedItem().Left, GetSelection().GetSelectedItem().Top);
                    SelectionSizeText.Text = string.Format(StringLookup.GetString(1634092554), GetSelection().GetSelectedItem().Width, GetSelection().GetSelectedItem().Height);
                }
            }

            // IsVisible also needs the window to be shown. When the title fits MaxWidth its
            // tooltip is removed, otherwise it repeats the full title.
            if (ObjectStatusItem.IsVisible)
            {
                if (WpfUtil.DoesTextFit(ObjectTitleText.Text, ObjectTitleText.MaxWidth, ObjectTitleText.FontFamily, ObjectTitleText.FontSize, ObjectTitleText.Foreground))
                {
                    ObjectTitleText.ToolTip = null;
                }
                else
                {
                    ObjectTitleText.ToolTip = ObjectTitleText.Text;
                }
            }

            // The uncalculated and issue counts are recomputed only when recount is true. Most
            // callers pass false and reuse the stored counts.
            UpdateUncalculatedStatus(recount);
            UpdateIssuesStatus(recount);
        }

        private void UpdateServerStatus()
        {
            // Cleared first so that a server with no selected link, or neither mode with no
            // workspace file, shows an empty name and no tooltip.
            ServerNameText.Text = string.Empty;
            string description = string.Empty;

            // Server mode shows the selected space name, or an empty string when it is null. The
            // link description, with its first letter lowercased, goes into the tooltip.
            if (ConnectorRegistry.IsServerMode())
            {
                if (ConnectorHostProvider.GetCurrent().SelectedServerLink != null)
                {
                    ServerNameText.Text = ConnectorHostProvider.GetCurrent().SelectedServerLink.SelectedSpaceName ?? string.Empty;
                    description = StringUtil.LowercaseFirst(ConnectorHostProvider.GetCurrent().SelectedServerLink.Description);
                }
            }
            else if (!string.IsNullOrEmpty(ConnectorRegistry.GetWorkspaceFile()))
            {
                // Outside server mode the workspace file name is shown and its full path goes into
                // the tooltip.
                ServerNameText.Text = Path.GetFileName(ConnectorRegistry.GetWorkspaceFile()) ?? string.Empty;
                description = ConnectorRegistry.GetWorkspaceFile();
            }

            WpfUtil.SetToolTip(string.IsNullOrEmpty(description) ? null : string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634092666)), description), new FrameworkElement[] { ServerImage, ServerNameText });
        }

        private void UpdateModuleStatus()
        {
            // Without a selected module the name is empty and both the image and text lose their
            // tooltip.
            string moduleName = GetProject().SelectedModule != null ? GetProject().SelectedModule.Name : string.Empty;
            ModuleNameText.Text = moduleName;
            WpfUtil.SetToolTip(string.IsNullOrEmpty(moduleName) ? null : string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634092644)), moduleName), new FrameworkElement[] { ModuleImage, ModuleNameText });
        }

        public void UpdateUncalculatedStatus(bool recount)
        {
            // A recount covers only the selected module. The count stays stored on the project for
            // calls without recount.
            if (recount)
            {
                GetProject().UpdateUncalculatedActionCounter(GetSelectedModule());
            }

            // The item is hidden at zero. Its text and tooltip are updated only when the count is
            // positive, so a hidden item may keep an old number.
            WpfUtil.SetVisibility(GetProject().UncalculatedActionCount > 0, new UIElement[] { UncalculatedStatusItem });

            if (GetProject().UncalculatedActionCount > 0)
            {
                UncalculatedText.Text = GetProject().UncalculatedActionCount.ToString();
                UncalculatedImage.ToolTip = string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634092621)), ContractsUtil.QuantityString(GetProject().UncalculatedActionCount, LocalizeExtension.Localize(this, StringLookup.GetString(1634092714))));
            }
        }

        public void UpdateIssuesStatus(bool recount)
        {
            // A recount builds an engine model from the selected module, collects its errors and
            // warnings, and stores both counts on the project.
            if (recount)
            {
                Morph.Engine.Model model = new Morph.Engine.Model(GetSelectedModule());
                Morph.CSContracts.Errors.Error[] errors = Morph.Engine.ModelServices.CollectErrors(model);
                Morph.CSContracts.Errors.Warning[] warnings = Morph.Engine.ModelServices.CollectWarnings(model);
                GetProject().ErrorCount = errors.Length;
                GetProject().WarningCount = warnings.Length;
            }

            // Link texts are rewritten only for positive counts. At zero they keep stale text but
            // are hidden by the visibility rules below.
            if (GetProject().ErrorCount > 0)
            {
                ErrorLink.LinkText = ContractsUtil.QuantityString(GetProject().ErrorCount, LocalizeExtension.Localize(this, StringLookup.GetString(1634132147)));
                ErrorImage.ToolTip = ContractsUtil.QuantityString(GetProject().ErrorCount, LocalizeExtension.Localize(this, StringLookup.GetString(1634092711)));
            }

            if (GetProject().WarningCount > 0)
            {
                // The warning link passes 99 as a limit to the quantity formatter, while the
                // tooltip passes the full count.
                WarningLink.LinkText = ContractsUtil.QuantityWithPlus(GetProject().WarningCount, 99, LocalizeExtension.Localize(this, StringLookup.GetString(1634132241)));
                WpfUtil.SetToolTip(ContractsUtil.QuantityString(GetProject().WarningCount, LocalizeExtension.Localize(this, StringLookup.GetString(1634132241))), new FrameworkElement[] { WarningImage, WarningLink });
            }

            // NoIssuesText depends only on the error count, so with warnings but no errors it
            // shows together with the warning item.
            WpfUtil.SetVisibility(GetProject().ErrorCount > 0 || GetProject().WarningCount > 0, new UIElement[] { IssuesStatusItem });
            WpfUtil.SetVisibility(GetProject().ErrorCount == 0, new UIElement[] { NoIssuesText });
            WpfUtil.SetVisibility(GetProject().ErrorCount > 0, new UIElement[] { ErrorImage, ErrorLink });
            WpfUtil.SetVisibility(GetProject().WarningCount > 0, new UIElement[] { WarningStatusItem });
        }

        private void SetInputStatus(TextBlock text, Image image, string caption, int width, int length)
        {
            // Width and length share one number format string with a separator between them. The
            // tooltip spells out both as quantities after the caption.
            text.Text = width.ToString(StringLookup.GetString(1634198697)) + StringLookup.GetString(1634092695) + length.ToString(StringLookup.GetString(1634198697));
            WpfUtil.SetToolTip(caption + StringLookup.GetString(1634152051) + ContractsUtil.QuantityString(width, LocalizeExtension.Localize(this, StringLookup.GetString(1634176675))) + StringLookup.GetString(1634185350) + ContractsUtil.QuantityString(length, LocalizeExtension.Localize(this, StringLookup.GetString(1634095703))), new FrameworkElement[] { image, text });
        }

        private void SetOutputStatus(ActionBase action)
        {
            // Leaves the output labels untouched when the output is invalid. UpdateStatusBar has
            // already hidden the output item in that case.
            if (!action.IsOutputValid)
            {
                return;
            }

            // The action's index in its table decides whether a change is highlighted. The first
            // action (index 0) never shows fields or rows as changed.
            int actionIndex = ((ModelObject)action.Table).Actions.IndexOf(action);
            Morph.FSContracts.Dataset output = action.FirstOutput.Dataset;
            bool fieldsChanged = false;
            bool rowsChanged = false;

            if (action.InputCount > 0 && action.IsFirstInputCalculated)
            {
                // A change is marked only for a calculated first input and a later action. For
                // example, an action at index 2 with 10 input fields and 8 output fields gets the
                // changed brush on the fields count.
                fieldsChanged = actionIndex > 0 && action.FirstInput.Dataset.Fields.Length != output.Fields.Length;
                rowsChanged = actionIndex > 0 && action.FirstInput.Dataset.Length != output.Length;
            }

            OutputFieldsRun.Text = output.Fields.Length.ToString(StringLookup.GetString(1634198697));
            OutputFieldsRun.Foreground = fieldsChanged ? StatusBrushes.GetChangedBrush() : StatusBrushes.GetDefaultBrush();
            OutputLengthRun.Text = output.Length.ToString(StringLookup.GetString(1634198697));
            OutputLengthRun.Foreground = rowsChanged ? StatusBrushes.GetChangedBrush() : StatusBrushes.GetDefaultBrush();

            WpfUtil.SetToolTip(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634092687)), ContractsUtil.QuantityString(output.Fields.Length, LocalizeExtension.Localize(this, StringLookup.GetString(1634176675))), ContractsUtil.QuantityString(output.Length, LocalizeExtension.Localize(this, StringLookup.GetString(1634095703)))), new FrameworkElement[] { OutputImage, OutputText });
        }

        private void UpdateRowCountStatus()
        {
            Morph.FSContracts.IDataset dataset = Workspace.GetDisplayedDataset();
            // The row count label is updated only when the workspace shows row counts and has a
            // displayed dataset, matching the visibility set in UpdateStatusBar.
            if (Workspace.IsRowCountVisible() && dataset != null)
            {
                RowCountText.Text = dataset.Length.ToString(StringLookup.GetString(1634198697));

                if (Workspace.GetSelectedAction() != null && Workspace.GetSelectedAction().IsOutputValid)
                {
                    int outputLength = Workspace.GetSelectedAction().FirstOutput.Dataset.Length;
                    // The displayed length is compared with the selected action's output length.
                    // For example, 40 displayed rows against 100 output rows uses the changed
                    // brush, and equal lengths use the default one.
                    RowCountText.Foreground = dataset.Length != outputLength ? StatusBrushes.GetChangedBrush() : StatusBrushes.GetDefaultBrush();
                }
                else
                {
                    RowCountText.Foreground = StatusBrushes.GetDefaultBrush();
                }

                WpfUtil.SetToolTip(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634092785)), ContractsUtil.QuantityString(dataset.Length, LocalizeExtension.Localize(this, StringLookup.GetString(1634095703)))), new FrameworkElement[] { RowCountImage, RowCountText });
            }
        }

        private void UpdateRowNumberStatus()
        {
            if (Workspace.GetSelectedTableView() != null && Workspace.GetSelectedTableView().DataGrid.GetSelectedRowIndex() > -1)
            {
                // The grid index is zero-based while the label is one-based, so index 0 shows as
                // 1.
                string rowNumber = (Workspace.GetSelectedTableView().DataGrid.GetSelectedRowIndex() + 1).ToString(StringLookup.GetString(1634198697));
                RowNumberText.Text = rowNumber;
                WpfUtil.SetToolTip(string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634092773)), rowNumber), new FrameworkElement[] { RowNumberImage, RowNumberText });
            }
        }

        private void ErrorLink_Click(object sender, RoutedEventArgs e)
        {
            ShowIssues(false);
        }

        private void ErrorImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowIssues(false);
        }

        private void WarningImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowIssues(true);
        }

        private void WarningLink_Click(object sender, RoutedEventArgs e)
        {
            ShowIssues(true);
        }

        /// <summary>
        /// Shows the busy indicator after a short delay unless it gets hidden meanwhile
        /// </summary>
        public async void ShowBusyIndicator(int taskCount)
        {
            // Does nothing while the indicator is already visible, so overlapping calls do not
            // restart the delay.
            if (BusyStatusItem.IsVisible)
            {
                return;
            }

            // Cleared before the delay, so only a HideBusyIndicator call during the next 500 ms
            // keeps the indicator hidden.
            isBusyIndicatorHidden = false;
            // The 500 ms delay keeps short tasks from flashing the indicator. Control returns to
            // the caller here.
            await Task.Delay(500);

            // A single task uses a fixed text. Several tasks use a format string filled with the
            // count.
            if (taskCount == 1)
            {
                BusyText.Text = LocalizeExtension.Localize(this, StringLookup.GetString(1634094813));
            }
            else
            {
                BusyText.Text = string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634094796)), taskCount);
            }

            // For example, a task that ends 300 ms after the call sets the flag in
            // HideBusyIndicator, and the indicator never appears even though its text was updated.
            if (!isBusyIndicatorHidden)
            {
                WpfUtil.SetVisibility(true, new UIElement[] { BusyStatusItem });
            }
        }

        public void HideBusyIndicator()
        {
            // Setting the flag as well as hiding covers both cases: an indicator already shown,
            // and one still waiting out its delay.
            isBusyIndicatorHidden = true;
            WpfUtil.SetVisibility(false, new UIElement[] { BusyStatusItem });
        }

        #endregion

        #region Recent Files

        private void InitializeRecentFiles()
        {
            // The recent files list fills the menu items itself and calls RecentFile_Selected with
            // the chosen menu item and path.
            AppServices.GetRecentFiles().AttachMenuItems(RecentFilesView.GetMenu().Items);
            AppServices.GetRecentFiles().AddFileSelectedHandler(new ObjectEventHandler<Tuple<MenuItem, string>>(RecentFile_Selected));
        }

        private void RecentFile_Selected(object sender, ObjectEventArgs<Tuple<MenuItem, string>> e)
        {
            // Both the session and the save prompt must agree before the selection is reset and
            // the file is loaded. A null leave answer counts as agreement.
            bool? canLeave = GetSession().ConfirmLeave(true);
            if (canLeave != false && ConfirmSaveChanges())
            {
                GetSession().ResetSelection(null);

                // AutoRun is checked on the workspace's module here rather than on
                // GetSelectedModule().
                if (Workspace.GetModule().AutoRun)
                {
                    AutoRunner.Stop();
                }

                // The save prompt has already run above, so LoadProject is told not to ask again.
                LoadProject(e.Object.Item2, false);
            }
        }

        #endregion

        #region Undo

        public void Undo()
        {
            // Returns quietly when there is nothing to undo, so the keyboard shortcut is harmless
            // on an empty history.
            if (!UndoManager.CanUndo())
            {
                return;
            }

            try
            {
                // The description is logged before Undo runs, because afterwards the top of the
                // history is a different item.
                DialogService2.LogUndo(UndoManager.GetUndoDescription());
                UndoManager.Undo();
                // After the model changes it is recalculated and the status bar refreshed without
                // a recount. Any exception goes to ReportError instead of escaping.
                GetSession().Recalculate();
                UpdateStatusBar(false);
            }
            catch (Exception exception)
            {
                AppServices.ReportError(exception, LocalizeExtension.Localize(this, StringLookup.GetString(1634107572)));
            }
        }

        public void Redo()
        {
            if (!UndoManager.CanRedo())
            {
                return;
            }

            try
            {
                // Mirrors Undo: log the redo description, redo, recalculate, refresh the status
                // bar, and report any exception.
                DialogService2.LogRedo(UndoManager.GetRedoDescription());
                UndoManager.Redo();
                GetSession().Recalculate();
                UpdateStatusBar(false);
            }
            catch (Exception exception)
            {
                AppServices.ReportError(exception, LocalizeExtension.Localize(this, StringLookup.GetString(1634107572)));
            }
        }

        #endregion

        #region Delegate Handlers

        /// <summary>
        /// Disables the keyboard interaction
        /// </summary>
        public void Morph_DisableKeyboardInteraction()
        {
            // Turning off hit testing blocks mouse input to the window, and the flag makes
            // OnPreviewKeyDown swallow every key. Calls are expected in pairs with
            // Morph_EnableKeyboardInteraction.
            IsHitTestVisible = false;
            this.isKeyboardInteractionDisabled = true;
        }

        /// <summary>
        /// Enables the keyboard interaction
        /// </summary>
        public void Morph_EnableKeyboardInteraction()
        {
            // Restores both mouse hit testing and keyboard handling that
            // Morph_DisableKeyboardInteraction turned off.
            IsHitTestVisible = true;
            this.isKeyboardInteractionDisabled = false;
        }

        private void ReadWindowState()
        {
            // A saved Minimized state is stored by SaveWindowState when the window closes
            // minimized, and is read back here as Normal.
            System.Windows.WindowState windowState = AppServices.GetSettings().MainWindowState;

            //Do not start minimized
            if (windowState == System.Windows.WindowState.Minimized)
                windowState = System.Windows.WindowState.Normal;

            this.WindowState = windowState;

            //Set new location and size
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                // A Maximized start skips the stored bounds, so it opens with its default size and
                // location.
                ConfigurationUtil.ReadWindowLocationAndSize(this, AppServices.GetSettings().MainWindowLocationAndSize, false);
            }

            // The workspace restores its own layout here, paired with OnMainWindowClose in
            // SaveWindowState.
            this.Workspace.OnMainWindowLoad();
        }

        private void SaveWindowState()
        {
            // The state is saved in every case, but bounds only when Normal, so closing while
            // maximized keeps the last normal bounds for the next start.
            AppServices.GetSettings().MainWindowState = this.WindowState;

            //Save window state and window size if normal
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                ConfigurationUtil.SaveWindowLocationAndSize(this, AppServices.GetSettings().MainWindowLocationAndSize);
            }

            // Runs only from the full close path in OnClosing, after the session is disposed.
            this.Workspace.OnMainWindowClose();
        }

        private void Morph_Icon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AppServices.OpenWebsite();
        }

        private void Support_Icon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AppServices.OpenSupportSite();
        }

        private void Community_Icon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AppServices.OpenCommunitySite();
        }

        #endregion

        #region Product Info

        private void InitializeProductInfo()
        {
            ProductNameText.Text = WpfUtil.GetApplicationProductName();
            CopyrightText.Text = WpfUtil.GetApplicationCopyright();
            // The version text is a localized format string filled with the application version
            // string.
            VersionText.Text = string.Format(LocalizeExtension.Localize(this, StringLookup.GetString(1634092756)), WpfUtil.GetApplicationVersionString());
        }

        public void RefreshDataView()
        {
            // Dispatcher.Invoke is synchronous: the caller waits until DataView has refreshed on
            // the UI thread.
            this.Dispatcher.Invoke(new System.Action(() => DataView.Refresh()));
        }

        #endregion

        #region Context Help

        /// <summary>
        /// Shows the context sensitive help on each mouse over event
        /// </summary>
        private void ShowContextHelpOnMouseOver()
        {
            // The buttons are copied into a list before iterating. Each one whose command name, or
            // failing that its own Name, is in the help table gets the shared tooltip and an
            // opening handler.
            foreach (Control control in new List<Control>(WpfUtil.FindLogicalChildren<ButtonBase>(MainTabs)))
            {
                RoutedCommand routedCommand = null;
                // Assumes each button's Command is a RoutedCommand or null.
                routedCommand = (RoutedCommand)((ButtonBase)control).Command;
                if (routedCommand != null && ContextHelpProvider.ContainsKeyInTransformationTable(routedCommand.Name))
                {
                    // When the button sits inside a CommandHost, the tooltip goes on the host so
                    // it covers the whole host area. ButtonBaseTooltip_ToolTipOpening then reads
                    // the host's Command.
                    CommandHost commandHost = WpfUtil.FindParentByType<CommandHost>(control);
                    if (commandHost == null)
                    {
                        control.ToolTip = tbFilePathTooltip;
                        control.ToolTipOpening += ButtonBaseTooltip_ToolTipOpening;
                    }
                    else
                    {
                        commandHost.ToolTip = tbFilePathTooltip;
                        commandHost.ToolTipOpening += ButtonBaseTooltip_ToolTipOpening;
                    }
                }
                else if (ContextHelpProvider.ContainsKeyInTransformationTable(control.Name))
                {
                    // Buttons without a known command are matched by control Name, and their
                    // tooltip text is later looked up with that name.
                    control.ToolTip = tbFilePathTooltip;
                    control.ToolTipOpening += ButtonBaseTooltip_ToolTipOpening;
                }
            }
        }

        /// <summary>
        /// Fills the shared tooltip with the help text of the hovered button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonBaseTooltip_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            RoutedCommand routedCommand = null;
            if (sender is CommandHost)
            {
                routedCommand = (RoutedCommand)((CommandHost)sender).Command;
            }
            else
            {
                routedCommand = (RoutedCommand)((ButtonBase)sender).Command;
            }

            if (routedCommand != null)
            {
                string balloontip = string.Empty;
                // Undo and Redo buttons get the undo manager's current description as extra text,
                // so the tooltip names the step that would be undone or redone. Other commands
                // pass an empty string.
                if (routedCommand.Name == UndoCommand.Name)
                {
                    balloontip = UndoManager.GetUndoToolTip();
                }
                else if (routedCommand.Name == RedoCommand.Name)
                {
                    balloontip = UndoManager.GetRedoToolTip();
                }
                // The shared tooltip's content is rebuilt on each opening from the help provider,
                // keyed by the command name.
                tbFilePathTooltip.Content = ContextHelpProvider.ContainsValueInTooltip(routedCommand.Name, balloontip);
                return;
            }

            // Reached only for a sender without a command, which was registered by its control
            // Name, so the same name is the lookup key here.
            tbFilePathTooltip.Content = ContextHelpProvider.ContainsValueInTooltip(((Control)sender).Name, string.Empty);
        }

        #endregion

        #region Home Tab

        public bool IsHomeExpanded()
        {
            return isHomeExpanded;
        }

        private void SetHomeExpanded(bool isExpanded)
        {
            isHomeExpanded = isExpanded;
        }

        /// <summary>
        /// Gives the whole window height to the top row and collapses the middle and bottom rows to
        /// zero, then selects the edit tab. A second call while expanded does nothing.
        /// </summary>
        public void ExpandHome()
        {
            if (IsHomeExpanded())
            {
                return;
            }

            SetHomeExpanded(true);
            TopRowDefinition.Height = new GridLength(1d, GridUnitType.Star);
            MiddleRowDefinition.Height = new GridLength(0d);
            BottomRowDefinition.Height = new GridLength(0d);
            MainTabs.SelectedItem = EditTab;
        }

        /// <summary>
        /// Restores the 100-pixel, star and auto row heights. The work tab is selected and focused
        /// only when selectWorkTab is true. It does nothing when home is not expanded.
        /// </summary>
        public void CollapseHome(bool selectWorkTab)
        {
            if (!IsHomeExpanded())
            {
                return;
            }

            SetHomeExpanded(false);
            TopRowDefinition.Height = new GridLength(100d);
            MiddleRowDefinition.Height = new GridLength(1d, GridUnitType.Star);
            BottomRowDefinition.Height = GridLength.Auto;

            if (selectWorkTab)
            {
                MainTabs.SelectedItem = WorkTab;
                WorkTab.Focus();
            }
        }

        #endregion

        #region Startup Screen

        private void ShowStartupViewIfRequired()
        {
            // Until first-run setup is marked complete in settings, the tabs, workspace and status
            // strip are hidden and only StartupView shows.
            if (!AppServices.GetSettings().FirstScreenCompleted)
            {
                WpfUtil.SetVisibility(false, new UIElement[] { MainTabs, Workspace, StatusStrip });
                WpfUtil.SetVisibility(true, new UIElement[] { StartupView });
            }
        }

        private void StartupView_Completed(object sender, EventArgs e)
        {
            WpfUtil.SetVisibility(false, new UIElement[] { StartupView });
            WpfUtil.SetVisibility(true, new UIElement[] { MainTabs, Workspace, StatusStrip });
            // After the first-run view completes, the home tab opens expanded over the workspace.
            ExpandHome();

            // Samples are loaded only when the startup view reports that the user asked for them.
            if (StartupView.ShouldShowSamples())
            {
                DataView.ShowSamples();
            }
        }

        public void News_CollectionChanged(object sender, EventArgs e)
        {
            // The feed event is marshalled onto the window's dispatcher, so DataView is updated on
            // the UI thread whichever thread raised it.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                DataView.SetNews(AppServices.GetNewsFeed());
            }));
        }

        private void ConnectorRegistry_Changed(object sender, EventArgs e)
        {
            // Registry changes can switch between server mode and workspace-file mode, both of
            // which UpdateServerStatus reads.
            UpdateServerStatus();
        }

        #endregion
    }
}
