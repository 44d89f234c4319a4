/*
 * The application's main WPF window: it owns the current Project, turns keys and toolbar buttons
 * into work on the shared DocumentWorkspace, and keeps the tabs, layout rows and status bar in
 * step with that work. Every routed command passes through OnCommandCanExecute and
 * OnCommandExecuted, which match the command's Name against Resources.ayv ids and dispatch in one
 * long chain. A project enters through NewProject, LoadProject or OpenFileAsync, is installed by
 * SetCurrentProject, and is then pushed to the workspace and status bar by OnProjectLoaded and
 * RefreshDetails. Before a command, a tab switch or a close replaces anything, the project
 * session's mno is asked to close open editors and ConfirmSaveChanges is asked about unsaved work.
 * Several bool fields (editor maximized, tabs maximized, hit test, busy indicator) make the show,
 * hide and restore pairs safe to call repeatedly.
 */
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

namespace AnalysisViews
{
    /// <summary>
    /// Description of MainWindow.
    /// </summary>
    internal sealed partial class MainWindow : Window, IStatusAware, ILocalizeable
    {
        /// <summary>
        /// Changed only through SetIsEditorMaximized, by MaximizeEditor and RestoreEditor; each of
        /// those returns early when the flag already matches, so calling either twice does nothing.
        /// </summary>
        private bool editorMaximized;
        /// <summary>
        /// Null only until OpenInitialProject, NewProject or LoadProject first runs, which is why
        /// ConfirmSaveChanges, GetSelectedModule and RefreshDetails test it. Replace it through
        /// SetCurrentProject so the canvas controller is told as well.
        /// </summary>
        private Project project;
        /// <summary>
        /// Set by HideBusyIndicator and read by ShowBusyIndicatorAfterDelay after its wait, so a
        /// hide that lands during the 500 ms delay keeps the indicator from appearing at all.
        /// </summary>
        private bool busyIndicatorHidden;
        /// <summary>
        /// Mirrors IsHitTestVisible as set by DisableHitTest and EnableHitTest. IsHitTestVisible
        /// only stops mouse hit testing, so OnPreviewKeyDown reads this flag to block keyboard
        /// input too.
        /// </summary>
        private bool hitTestDisabled;
        /// <summary>
        /// True while the Home tab fills the window; read by OnPreviewKeyDown and OnTabChanging,
        /// and changed only through MaximizeTabs and RestoreTabs.
        /// </summary>
        private bool tabsMaximized;
        /// <summary>
        /// One ToolTip instance shared by every button InitCommandToolTips wires up. Its Content is
        /// rewritten in OnCommandToolTipOpening each time any of them opens, so it holds no
        /// per-button text of its own.
        /// </summary>
        private ToolTip commandToolTip = new ToolTip();

        public MainWindow()
        {
            // InitializeComponent must run first because every later step in the constructor
            // touches named XAML elements such as DocumentWorkspace, ToolsPanel and MainTabs.
            this.InitializeComponent();

            this.Icon = AppHost.hmq();
            this.DocumentWorkspace.rkz(this);
            this.InitAboutInfo();

            // ModelRegistry, ClipboardService2 and ColumnFilterActions each receive this same
            // DocumentWorkspace instance, as do the project session and canvas controller below,
            // so they all act on one workspace.
            ModelRegistry.jvf(this.DocumentWorkspace);
            ClipboardService2.kgf(this.DocumentWorkspace);
            ColumnFilterActions.cjv(this.DocumentWorkspace);

            // The project session and canvas controller are read back from DocumentWorkspace (rkk
            // and rku) and are then handed the workspace. The canvas controller also gets this
            // window. ToolsPanel and EnumSelector are attached through rsi().
            this.GetProjectSession().mms(this.DocumentWorkspace);
            this.DocumentWorkspace.rsi().oll(this.ToolsPanel);
            this.DocumentWorkspace.rsi().olg(this.EnumSelector);
            this.GetCanvasController().vtx(this.DocumentWorkspace);
            this.GetCanvasController().vtv(this);

            // The commands are static, so the gestures appended here are stored on the type rather
            // than on this window instance.
            this.RegisterInputGestures();
            // Placement is restored before the window is shown, so it opens at the saved state and
            // bounds.
            this.RestoreWindowPlacement();
            this.InitRecentFiles();

            // CurrentChanging is cancelable, which is what lets OnTabChanging veto a tab switch
            // when open editors or the workspace refuse to let go.
            this.MainTabs.Items.CurrentChanging += new CurrentChangingEventHandler(this.OnTabChanging);

            // The first two server-link events and the space event all end in RefreshSpaceInfo.
            // The third server-link event calls SpaceService.bil directly. License changes reach
            // the workspace panel through RefreshOnDispatcher.
            ServerLinkService.ecw(new EventHandler(this.OnServerLinkChanged));
            ServerLinkService.ecy(new EventHandler(this.OnServerLinkSelected));
            ServerLinkService.eda(new EventHandler((sender, args) => SpaceService.bil()));
            SpaceService.bjx(new EventHandler(this.OnSpaceChanged));
            LicenseManager.dnm(new EventHandler<LicenseState>(this.OnLicenseChanged));

            // This runs last, so when the splash is needed its visibility changes override
            // anything set by the steps above.
            this.ShowSplashIfNeeded();
        }

        /// <summary>
        /// Each command's Name is produced by Resources.ayv from the id given here, and the two
        /// command handlers match on that Name by calling Resources.ayv with the same id. An id
        /// changed here must therefore be changed in OnCommandCanExecute and OnCommandExecuted as
        /// well. Being static, these commands and their gesture lists are shared by every
        /// MainWindow.
        /// </summary>
        public static RoutedCommand NewProjectCommand = new RoutedCommand(Resources.ayv(-1667674201), typeof(MainWindow));
        public static RoutedCommand RunModelCommand = new RoutedCommand(Resources.ayv(-1667674183), typeof(MainWindow));
        public static RoutedCommand RunModelDebugCommand = new RoutedCommand(Resources.ayv(-1667674161), typeof(MainWindow));
        public static RoutedCommand ClearModelCommand = new RoutedCommand(Resources.ayv(-1667674145), typeof(MainWindow));
        public static RoutedCommand ShowLogCommand = new RoutedCommand(Resources.ayv(-1667674129), typeof(MainWindow));
        public static RoutedCommand OpenDocumentationCommand = new RoutedCommand(Resources.ayv(-1667674120), typeof(MainWindow));
        public static RoutedCommand ExportModelCommand = new RoutedCommand(Resources.ayv(-1667674340), typeof(MainWindow));
        public static RoutedCommand OpenFolderCommand = new RoutedCommand(Resources.ayv(-1667674322), typeof(MainWindow));
        public static RoutedCommand EditThumbnailCommand = new RoutedCommand(Resources.ayv(-1667674335), typeof(MainWindow));
        public static RoutedCommand MaximizeEditorCommand = new RoutedCommand(Resources.ayv(-1667674293), typeof(MainWindow));
        public static RoutedCommand NewTableCommand = new RoutedCommand(Resources.ayv(-1667674287), typeof(MainWindow));
        public static RoutedCommand ToggleDetailsCommand = new RoutedCommand(Resources.ayv(-1667674269), typeof(MainWindow));
        public static RoutedCommand ToggleDataPanelCommand = new RoutedCommand(Resources.ayv(-1667674255), typeof(MainWindow));
        public static RoutedCommand CollapseCommand = new RoutedCommand(Resources.ayv(-1667673963), typeof(MainWindow));
        public static RoutedCommand DeleteCommand = new RoutedCommand(Resources.ayv(-1667695966), typeof(MainWindow));
        public static RoutedCommand ResetCommand = new RoutedCommand(Resources.ayv(-1667752572), typeof(MainWindow));
        public static RoutedCommand MergeCommand = new RoutedCommand(Resources.ayv(-1667652820), typeof(MainWindow));
        public static RoutedCommand SplitCommand = new RoutedCommand(Resources.ayv(-1667673949), typeof(MainWindow));
        public static RoutedCommand AlternateFindCommand = new RoutedCommand(Resources.ayv(-1667673908), typeof(MainWindow));
        public static RoutedCommand FitColumnsCommand = new RoutedCommand(Resources.ayv(-1667673894), typeof(MainWindow));
        public static RoutedCommand GroupCommand = new RoutedCommand(Resources.ayv(-1667673877), typeof(MainWindow));
        public static RoutedCommand GroupWithOptionsCommand = new RoutedCommand(Resources.ayv(-1667673864), typeof(MainWindow));
        public static RoutedCommand ZoomInCommand = new RoutedCommand(Resources.ayv(-1667674081), typeof(MainWindow));
        public static RoutedCommand ResetZoomCommand = new RoutedCommand(Resources.ayv(-1667674065), typeof(MainWindow));
        public static RoutedCommand ToggleQueryCommand = new RoutedCommand(Resources.ayv(-1667674054), typeof(MainWindow));
        public static RoutedCommand InspectCommand = new RoutedCommand(Resources.ayv(-1667674038), typeof(MainWindow));
        public static RoutedCommand ColumnsCommand = new RoutedCommand(Resources.ayv(-1667674026), typeof(MainWindow));
        public static RoutedCommand SortCommand = new RoutedCommand(Resources.ayv(-1667674016), typeof(MainWindow));
        public static RoutedCommand FilterCommand = new RoutedCommand(Resources.ayv(-1667673717), typeof(MainWindow));
        public static RoutedCommand GroupByCommand = new RoutedCommand(Resources.ayv(-1667673706), typeof(MainWindow));
        public static RoutedCommand UndoCommand = new RoutedCommand(Resources.ayv(-1667654567), typeof(MainWindow));
        public static RoutedCommand RedoCommand = new RoutedCommand(Resources.ayv(-1667654548), typeof(MainWindow));
        public static RoutedCommand SelectAllCommand = new RoutedCommand(Resources.ayv(-1667673691), typeof(MainWindow));
        public static RoutedCommand DuplicateCommand = new RoutedCommand(Resources.ayv(-1667673677), typeof(MainWindow));
        public static RoutedCommand GoToCommand = new RoutedCommand(Resources.ayv(-1667673664), typeof(MainWindow));
        public static RoutedCommand FindCommand = new RoutedCommand(Resources.ayv(-1667673646), typeof(MainWindow));
        public static RoutedCommand ReplaceCommand = new RoutedCommand(Resources.ayv(-1667673602), typeof(MainWindow));
        public static RoutedCommand AlignCommand = new RoutedCommand(Resources.ayv(-1667673847), typeof(MainWindow));
        public static RoutedCommand ShowLegendCommand = new RoutedCommand(Resources.ayv(-1667673832), typeof(MainWindow));
        public static RoutedCommand ApplyCommand = new RoutedCommand(Resources.ayv(-1667673822), typeof(MainWindow));
        public static RoutedCommand ShowDependenciesCommand = new RoutedCommand(Resources.ayv(-1667673780), typeof(MainWindow));
        public static RoutedCommand RefreshLinksCommand = new RoutedCommand(Resources.ayv(-1667673771), typeof(MainWindow));
        public static RoutedCommand PrintCommand = new RoutedCommand(Resources.ayv(-1667673757), typeof(MainWindow));
        public static RoutedCommand OpenHelpCommand = new RoutedCommand(Resources.ayv(-1667673743), typeof(MainWindow));
        public static RoutedCommand ExitCommand = new RoutedCommand(Resources.ayv(-1667673442), typeof(MainWindow));
        public static RoutedCommand AboutCommand = new RoutedCommand(Resources.ayv(-1667673451), typeof(MainWindow));
        public static RoutedCommand LicenseCommand = new RoutedCommand(Resources.ayv(-1667673432), typeof(MainWindow));
        public static RoutedCommand SettingsCommand = new RoutedCommand(Resources.ayv(-1667735407), typeof(MainWindow));
        public static RoutedCommand ExtensionsCommand = new RoutedCommand(Resources.ayv(-1667673417), typeof(MainWindow));
        public static RoutedCommand PluginsCommand = new RoutedCommand(Resources.ayv(-1667733736), typeof(MainWindow));
        public static RoutedCommand ShareCommand = new RoutedCommand(Resources.ayv(-1667673403), typeof(MainWindow));
        public static RoutedCommand CopyToClipboardCommand = new RoutedCommand(Resources.ayv(-1667752451), typeof(MainWindow));
        public static RoutedCommand CompileCommand = new RoutedCommand(Resources.ayv(-1667673391), typeof(MainWindow));
        public static RoutedCommand DebugCommand = new RoutedCommand(Resources.ayv(-1667719289), typeof(MainWindow));

        /// <summary>
        /// These three accessors read from DocumentWorkspace on every call rather than caching, so
        /// callers always get whatever object the workspace holds at that moment.
        /// </summary>
        public ProjectSession GetProjectSession()
        {
            return this.DocumentWorkspace.rkk;
        }

        public dje_zJ2HA32ME34D7RV6PE9X628SPDLETU82YAA_ejd GetCanvasController()
        {
            return this.DocumentWorkspace.rku;
        }

        public LinkManager GetServerStatusService()
        {
            return this.DocumentWorkspace.rsn();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // When AppHost.hka() is true, the window closes without closing editors, prompting to
            // save, disposing the session or storing its placement.
            if (!AppHost.hka())
            {
                this.DocumentWorkspace.rmb();
                this.DocumentWorkspace.rmc();

                // mno returns a nullable bool, and only an explicit false cancels; null and true
                // both go on to the unsaved-changes prompt. Editors are asked first, so a refusal
                // there stops the close before the user is asked about saving.
                bool? closed = this.GetProjectSession().mno(true);
                if (closed == false)
                {
                    e.Cancel = true;
                    return;
                }

                if (!this.ConfirmSaveChanges())
                {
                    e.Cancel = true;
                    return;
                }

                // Disposal and placement saving happen only after both checks pass, so a cancelled
                // close leaves the session intact and the placement unsaved.
                this.GetProjectSession().Dispose();
                this.SaveWindowPlacement();
            }
            // The base call runs even when Cancel was set above, because the base implementation
            // raises the Closing event that other listeners read.
            base.OnClosing(e);
        }

        /// <summary>
        /// While hit testing is disabled, every key is marked handled so routed commands and
        /// controls ignore input, and the Ctrl+Tab, F2 and Ctrl+PageDown/PageUp branches below are
        /// skipped.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (this.hitTestDisabled)
            {
                e.Handled = true;
                base.OnPreviewKeyDown(e);
                return;
            }

            // Keyboard.Modifiers is read at the moment of the event. Each flag is true whenever
            // its key is held, even with other modifiers held too, so Ctrl+Alt+Tab also counts as
            // control.
            bool control = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            if (e.Key == Key.Tab)
            {
                // Tab switching by keyboard is allowed only when the Home tab is not maximized,
                // the session's mnm() is false and the workspace's rrt() is false.
                if (!this.GetIsTabsMaximized() && !this.GetProjectSession().mnm() && !this.DocumentWorkspace.rrt())
                {
                    // The Ctrl+Shift test must come before the Ctrl-only test, because control
                    // alone is also true when Shift is held. Ctrl+Shift+Tab calls rnl and Ctrl+Tab
                    // calls rnk.
                    if (control && shift)
                    {
                        this.DocumentWorkspace.rnl();
                        e.Handled = true;
                    }
                    else if (control)
                    {
                        this.DocumentWorkspace.rnk();
                        e.Handled = true;
                    }
                }
                else if (control || (control && shift))
                {
                    // When switching is blocked, Ctrl+Tab is still marked handled, so the
                    // TabControl's own Ctrl+Tab navigation cannot change tabs behind the checks
                    // above. A plain Tab keeps its normal focus movement.
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.F2)
            {
                // F2 does nothing here while tabs are maximized or mnm() is true. Otherwise
                // Ctrl+F2 calls rnm when rrt() is false, and every other F2 calls rnn, including
                // Ctrl+F2 while rrt() is true.
                if (!this.GetIsTabsMaximized() && !this.GetProjectSession().mnm())
                {
                    if (control && !this.DocumentWorkspace.rrt())
                    {
                        this.DocumentWorkspace.rnm();
                        e.Handled = true;
                    }
                    else
                    {
                        this.DocumentWorkspace.rnn();
                        e.Handled = true;
                    }
                }
            }
            else if (e.Key == Key.Next)
            {
                // Key.Next and Key.Prior are the WPF names for PageDown and PageUp. Each is
                // forwarded to the canvas controller (vug or vuh) only with Ctrl held and rrt()
                // false.
                if (control && !this.DocumentWorkspace.rrt())
                {
                    this.GetCanvasController().vug();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Prior)
            {
                if (control && !this.DocumentWorkspace.rrt())
                {
                    this.GetCanvasController().vuh();
                    e.Handled = true;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The workspace panel and command tooltips are set up before OpenInitialProject runs.
            // RefreshDetails then fills the status bar for whichever project that produced, which
            // may be a new empty one.
            this.WorkspacePanel.aazs();
            this.InitCommandToolTips();
            this.OpenInitialProject();
            this.RefreshDetails(false);
            // Pending dispatcher work is processed before the selected tab is focused.
            WpfUtil.DoEvents();

            // The cast is guarded, so a SelectedItem that is not a TabItem simply receives no
            // focus.
            TabItem selectedTab = this.MainTabs.SelectedItem as TabItem;
            if (selectedTab != null)
            {
                selectedTab.Focus();
            }

            AppHost.hks().ewr();
            // The handler is attached before esd is called, so changes to this collection from
            // then on reach OnNewsChanged.
            AppHost.hkq().erz().CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnNewsChanged);

            if (AppHost.hjs().EnableNews)
            {
                AppHost.hkq().esd();
            }
        }

        private void RegisterInputGestures()
        {
            // Only these gestures are fixed at construction. Delete is left out because
            // UpdateToolbarState moves it between DeleteCommand and ShowDependenciesCommand
            // depending on browse mode. Ctrl+C goes to CopyToClipboardCommand, which
            // OnCommandExecuted sends to the grid's Copy.
            NewTableCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));

            GroupCommand.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control));
            GroupWithOptionsCommand.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control | ModifierKeys.Shift));

            RunModelCommand.InputGestures.Add(new KeyGesture(Key.F5));
            RunModelDebugCommand.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.Control));
            ShowLogCommand.InputGestures.Add(new KeyGesture(Key.F6));

            UndoCommand.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control));
            RedoCommand.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));

            ToggleDetailsCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
            ToggleDataPanelCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Shift));

            MergeCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control));
            SplitCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control | ModifierKeys.Shift));

            ToggleQueryCommand.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));

            LicenseCommand.InputGestures.Add(new KeyGesture(Key.F1, ModifierKeys.Shift));
            AboutCommand.InputGestures.Add(new KeyGesture(Key.F1));

            CopyToClipboardCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));

            CompileCommand.InputGestures.Add(new KeyGesture(Key.F7));
            DebugCommand.InputGestures.Add(new KeyGesture(Key.F8));

            GoToCommand.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Control));

            FindCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));
            AlternateFindCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Alt));
        }

        private void OnCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Until the window is initialized, CanExecute stays at its default of false, so every
            // command bound here is disabled.
            if (!this.IsInitialized)
            {
                return;
            }

            // Read once before the chain; it is only used by the delete branch, which is disabled
            // while mnm() is true.
            bool isEditing = this.GetProjectSession().mnm();
            string name = ((RoutedCommand)e.Command).Name;

            // Branches are tested in order and the first match wins. Names with no branch fall to
            // the final else and are always enabled. Some ids share a predicate: the three that
            // OnCommandExecuted sends to ApplyModuleVisibility(true), GenerateDocumentation and
            // ExportModel all use CanExportModel, and the id sent to SaveProject(false) needs a
            // project with IsChanged set.
            if (name == Resources.ayv(-1667674287))
                e.CanExecute = this.CanCreateTable();
            else if (name == Resources.ayv(-1667673352))
                e.CanExecute = this.GetCurrentProject() != null && this.GetCurrentProject().IsChanged;
            else if (name == Resources.ayv(-1667674183))
                e.CanExecute = this.DocumentWorkspace.rmi();
            else if (name == Resources.ayv(-1667674161) || name == Resources.ayv(-1667674120) || name == Resources.ayv(-1667674340))
                e.CanExecute = this.CanExportModel();
            else if (name == Resources.ayv(-1667674322))
                e.CanExecute = this.CanOpenFolder();
            else if (name == Resources.ayv(-1667674145))
                e.CanExecute = this.DocumentWorkspace.rmj();
            else if (name == Resources.ayv(-1667654567))
                e.CanExecute = ClipboardService2.kgj();
            else if (name == Resources.ayv(-1667654548))
                e.CanExecute = ClipboardService2.kgk();
            else if (name == Resources.ayv(-1667752451))
                e.CanExecute = this.DocumentWorkspace.rrg();
            else if (name == Resources.ayv(-1667695966))
                e.CanExecute = this.DocumentWorkspace.rnx() && !isEditing;
            else if (name == Resources.ayv(-1667752572))
                e.CanExecute = this.DocumentWorkspace.rom();
            else if (name == Resources.ayv(-1667652820))
                e.CanExecute = this.DocumentWorkspace.roo();
            else if (name == Resources.ayv(-1667673949))
                e.CanExecute = this.DocumentWorkspace.roq();
            else if (name == Resources.ayv(-1667674269) || name == Resources.ayv(-1667674255))
                e.CanExecute = this.DocumentWorkspace.rod();
            else if (name == Resources.ayv(-1667673877) || name == Resources.ayv(-1667673864))
                e.CanExecute = this.DocumentWorkspace.rof();
            else if (name == Resources.ayv(-1667673908))
                e.CanExecute = this.DocumentWorkspace.rmm();
            else if (name == Resources.ayv(-1667673894))
                e.CanExecute = this.DocumentWorkspace.rmn();
            else if (name == Resources.ayv(-1667674054))
                e.CanExecute = this.DocumentWorkspace.rlo();
            else if (name == Resources.ayv(-1667674038))
                e.CanExecute = this.DocumentWorkspace.rov();
            else if (name == Resources.ayv(-1667674026))
                e.CanExecute = this.DocumentWorkspace.rph();
            else if (name == Resources.ayv(-1667674016))
                e.CanExecute = this.DocumentWorkspace.rpi();
            else if (name == Resources.ayv(-1667673717))
                e.CanExecute = this.DocumentWorkspace.rpo();
            else if (name == Resources.ayv(-1667673706))
                e.CanExecute = this.DocumentWorkspace.rpq();
            else if (name == Resources.ayv(-1667673691))
                e.CanExecute = this.DocumentWorkspace.rrn();
            else if (name == Resources.ayv(-1667673677))
                e.CanExecute = this.DocumentWorkspace.rro();
            else if (name == Resources.ayv(-1667673780))
                e.CanExecute = this.GetServerStatusService().dsn();
            else if (name == Resources.ayv(-1667673664))
                e.CanExecute = this.DocumentWorkspace.rrx();
            else if (name == Resources.ayv(-1667673646))
                e.CanExecute = this.DocumentWorkspace.rrz();
            else if (name == Resources.ayv(-1667673602))
                e.CanExecute = this.DocumentWorkspace.rrt();
            else if (name == Resources.ayv(-1667673403))
                e.CanExecute = this.DocumentWorkspace.rsb();
            else
                e.CanExecute = true;
        }

        private void OnCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string name = ((RoutedCommand)e.Command).Name;

            // saving requires the open editors to be committed first
            if (HelperUtil.IsOneOf(name, new object[] { Resources.ayv(-1667673352), Resources.ayv(-1667673585) }))
            {
                // These two ids are the ones dispatched to SaveProject(false) and
                // SaveProject(true). When mnu() is true, moj() must accept with the selected
                // module's AutoRun as its third argument; otherwise mnp() must succeed. A failure
                // returns before mnn(false) and before any dispatch.
                if (this.GetProjectSession().mnu())
                {
                    if (!this.GetProjectSession().moj().__ncdcc35c814d2cc4ed0d8351e(false, false, this.GetSelectedModule().AutoRun))
                    {
                        return;
                    }
                }
                else if (!this.GetProjectSession().mnp())
                {
                    return;
                }
            }

            // running the model requires the open editors to be committed first
            if (HelperUtil.IsOneOf(name, new object[] { Resources.ayv(-1667674183), Resources.ayv(-1667674161) }) || name == Resources.ayv(-1667674201) && !this.GetSelectedModule().AutoRun)
            {
                // The condition parses as A || (B && C). The two ids sent to ApplyModuleVisibility
                // always enter. The id sent to ToggleAutoRun enters only while AutoRun is off, so
                // turning AutoRun on passes the same commit checks as a run, while turning it off
                // skips them.
                if (this.GetProjectSession().mnu() && !this.GetProjectSession().moj().__ncdcc35c814d2cc4ed0d8351e(true, false, false))
                {
                    return;
                }

                // mnp() is required here only when moa() is true, unlike the save block above,
                // where it is the fallback whenever mnu() is false.
                if (this.GetProjectSession().moa() && !this.GetProjectSession().mnp())
                {
                    return;
                }
            }

            // All commands except these twelve must have open editors closed through mno first.
            // The twelve are the ids dispatched to Close, UndoAction, RedoAction, rny, rox, rrp,
            // rrq, FitColumns, ToggleAutoRun, AppHost.hne, AppHost.hmu and OpenSettings. Close can
            // be exempt because OnClosing makes its own mno(true) call.
            if (!HelperUtil.IsOneOf(name, new object[]
                    {
                        Resources.ayv(-1667673442),
                        Resources.ayv(-1667654567),
                        Resources.ayv(-1667654548),
                        Resources.ayv(-1667695966),
                        Resources.ayv(-1667674038),
                        Resources.ayv(-1667673691),
                        Resources.ayv(-1667673677),
                        Resources.ayv(-1667673894),
                        Resources.ayv(-1667674201),
                        Resources.ayv(-1667673432),
                        Resources.ayv(-1667673451),
                        Resources.ayv(-1667735407)
                    }))
            {
                // keepOpen is true for the seven ids dispatched to GenerateDocumentation,
                // WindowHelper.twi, DialogLauncher.adhm, ExportModel, OpenPlugins, OpenExtensions
                // and rru(false); every other command passes false.
                bool keepOpen = HelperUtil.IsOneOf(name, new object[]
                    {
                        Resources.ayv(-1667674120),
                        Resources.ayv(-1667673391),
                        Resources.ayv(-1667674129),
                        Resources.ayv(-1667674340),
                        Resources.ayv(-1667733736),
                        Resources.ayv(-1667673417),
                        Resources.ayv(-1667673602)
                    });

                // As in OnClosing, only an explicit false aborts; null lets the command go ahead.
                bool? closed = this.GetProjectSession().mno(keepOpen);
                if (closed == false)
                {
                    return;
                }
            }

            // Every command that gets past the checks above reaches this mnn(false), before its
            // own dispatch.
            this.GetProjectSession().mnn(false);

            // Ids with no branch below still get mnn(false), the requery and RefreshDetails.
            // Dispatch uses the same Resources.ayv ids as OnCommandCanExecute, so keep the two
            // chains in step when adding a command.
            if (name == Resources.ayv(-1667673600))
                this.NewProject(true);
            else if (name == Resources.ayv(-1667727384))
                this.OpenProject();
            else if (name == Resources.ayv(-1667673352))
                this.SaveProject(false);
            else if (name == Resources.ayv(-1667673585))
                this.SaveProject(true);
            else if (name == Resources.ayv(-1667674201))
                this.ToggleAutoRun();
            else if (name == Resources.ayv(-1667674183))
                this.ApplyModuleVisibility(false);
            else if (name == Resources.ayv(-1667674161))
                this.ApplyModuleVisibility(true);
            else if (name == Resources.ayv(-1667674145))
                this.DocumentWorkspace.rmk();
            else if (name == Resources.ayv(-1667674129))
                DialogLauncher.adhm();
            else if (name == Resources.ayv(-1667673391))
                WindowHelper.twi(null);
            else if (name == Resources.ayv(-1667674120))
                this.GenerateDocumentation();
            else if (name == Resources.ayv(-1667674340))
                this.ExportModel();
            else if (name == Resources.ayv(-1667674322))
                this.OpenProjectFolder();
            else if (name == Resources.ayv(-1667674335))
                this.EditThumbnail();
            else if (name == Resources.ayv(-1667674293))
                this.MaximizeEditor();
            else if (name == Resources.ayv(-1667695966))
                this.DocumentWorkspace.rny();
            else if (name == Resources.ayv(-1667674269))
            {
                // In source mode (rsk() true), the details and data-panel ids go to rsi().olq,
                // otherwise to roe. The data-panel id passes true, true where the details id
                // passes false, false. The merge and split branches below split on source mode the
                // same way.
                if (this.DocumentWorkspace.rsk())
                    this.DocumentWorkspace.rsi().olq(false, false);
                else
                    this.DocumentWorkspace.roe(false, false);
            }
            else if (name == Resources.ayv(-1667674255))
            {
                if (this.DocumentWorkspace.rsk())
                    this.DocumentWorkspace.rsi().olq(true, true);
                else
                    this.DocumentWorkspace.roe(true, true);
            }
            else if (name == Resources.ayv(-1667673963))
                this.DocumentWorkspace.rnz(false);
            else if (name == Resources.ayv(-1667752572))
                this.DocumentWorkspace.ron();
            else if (name == Resources.ayv(-1667652820))
            {
                if (this.DocumentWorkspace.rsk())
                    this.DocumentWorkspace.rsi().olr();
                else
                    this.DocumentWorkspace.rop();
            }
            else if (name == Resources.ayv(-1667673949))
            {
                if (this.DocumentWorkspace.rsk())
                    this.DocumentWorkspace.rsi().ols();
                else
                    this.DocumentWorkspace.ror(true);
            }
            else if (name == Resources.ayv(-1667673908))
                this.ShowAlternateFind();
            else if (name == Resources.ayv(-1667673894))
                this.DocumentWorkspace.rnf().FitColumns();
            else if (name == Resources.ayv(-1667673877))
                this.DocumentWorkspace.rog(default(Point?), false, false);
            else if (name == Resources.ayv(-1667673864))
                this.DocumentWorkspace.rog(default(Point?), true, true);
            else if (name == Resources.ayv(-1667674287))
                this.NewTable();
            else if (name == Resources.ayv(-1667674054))
                this.DocumentWorkspace.rlp(true);
            else if (name == Resources.ayv(-1667674038))
                this.DocumentWorkspace.rox();
            else if (name == Resources.ayv(-1667674026))
                this.DocumentWorkspace.rpj();
            else if (name == Resources.ayv(-1667674016))
                this.DocumentWorkspace.rpk();
            else if (name == Resources.ayv(-1667673717))
                this.DocumentWorkspace.rpp();
            else if (name == Resources.ayv(-1667673706))
                this.DocumentWorkspace.rpr();
            else if (name == Resources.ayv(-1667674081))
                this.GetCanvasController().vtz(true);
            else if (name == Resources.ayv(-1667674065))
                this.GetCanvasController().vuq();
            else if (name == Resources.ayv(-1667654567))
                this.UndoAction();
            else if (name == Resources.ayv(-1667654548))
                this.RedoAction();
            else if (name == Resources.ayv(-1667673691))
                this.DocumentWorkspace.rrp();
            else if (name == Resources.ayv(-1667673677))
                this.DocumentWorkspace.rrq();
            else if (name == Resources.ayv(-1667673847))
                this.DocumentWorkspace.rsi().olp(default(Point?));
            else if (name == Resources.ayv(-1667673832))
                this.GetServerStatusService().dsh(default(Point?));
            else if (name == Resources.ayv(-1667673822))
                this.GetProjectSession().mnl();
            else if (name == Resources.ayv(-1667673780))
                this.GetServerStatusService().dsj();
            else if (name == Resources.ayv(-1667673771))
                this.GetServerStatusService().dth();
            else if (name == Resources.ayv(-1667673757))
                ModelPrinter.fli(this.DocumentWorkspace);
            else if (name == Resources.ayv(-1667752451))
                this.DocumentWorkspace.rnf().Copy();
            else if (name == Resources.ayv(-1667673743))
                HelpLauncher.ShowHelp();
            else if (name == Resources.ayv(-1667673442))
                this.Close();
            else if (name == Resources.ayv(-1667673451))
                AppHost.hmu();
            else if (name == Resources.ayv(-1667673432))
                AppHost.hne();
            else if (name == Resources.ayv(-1667735407))
                this.OpenSettings();
            else if (name == Resources.ayv(-1667673417))
                this.OpenExtensions();
            else if (name == Resources.ayv(-1667733736))
                this.OpenPlugins();
            else if (name == Resources.ayv(-1667673664))
                this.DocumentWorkspace.rry();
            else if (name == Resources.ayv(-1667673646))
                this.DocumentWorkspace.rsa();
            else if (name == Resources.ayv(-1667673602))
                this.DocumentWorkspace.rru(false);
            else if (name == Resources.ayv(-1667673403))
                this.DocumentWorkspace.rsc();
            else if (name == Resources.ayv(-1667719289))
                OutputWindowHelper.oha();

            // InvalidateRequerySuggested makes WPF call OnCommandCanExecute again, so button
            // states reflect what the command just changed. RefreshDetails(false) redraws the
            // status bar without recomputing counts.
            CommandManager.InvalidateRequerySuggested();
            this.RefreshDetails(false);
        }

        public void UpdateToolbarState()
        {
            // The AutoRun button image is chosen between two icon ids by the selected module's
            // AutoRun flag, and is left unchanged when no module is selected.
            if (this.GetSelectedModule() != null)
            {
                this.AutoRunButton.Image = this.GetSelectedModule().AutoRun ? IconProvider.irw(Resources.ayv(-1667673564)) : IconProvider.irw(Resources.ayv(-1667673578));
            }

            // the Delete key belongs to a different command in browse mode
            if (this.DocumentWorkspace.rsv())
            {
                // Delete is only ever the single gesture of one of these two commands. The count
                // tests look for exactly that one entry, so after the first call in a given mode,
                // further calls change nothing. Example: entering browse mode, DeleteCommand has 1
                // gesture, which is removed, and ShowDependenciesCommand goes from 0 to 1.
                if (DeleteCommand.InputGestures.Count == 1)
                {
                    DeleteCommand.InputGestures.RemoveAt(0);
                }

                if (ShowDependenciesCommand.InputGestures.Count == 0)
                {
                    ShowDependenciesCommand.InputGestures.Add(new KeyGesture(Key.Delete));
                }
            }
            else
            {
                if (ShowDependenciesCommand.InputGestures.Count == 1)
                {
                    ShowDependenciesCommand.InputGestures.RemoveAt(0);
                }

                if (DeleteCommand.InputGestures.Count == 0)
                {
                    DeleteCommand.InputGestures.Add(new KeyGesture(Key.Delete));
                }
            }

            // LicenseNotice is shown only when LicenseMode is not Lease and dnr().bon() or
            // dnr().bom() is true.
            WpfUtil.SetVisibility(AppHost.hjs().LicenseMode != LicenseMode.Lease && (LicenseManager.dnr().bon() || LicenseManager.dnr().bom()), new UIElement[] { this.LicenseNotice });
        }

        public void EnterSourceMode()
        {
            // The rsk() guard makes repeat calls do nothing. The tab is selected before rsl(true),
            // whereas ExitSourceMode clears the mode before selecting ModelTab.
            // StatusPresenter.hzo here and hzn on exit match what OnTabChanging calls for source
            // mode.
            if (this.DocumentWorkspace.rsk())
            {
                return;
            }

            this.MainTabs.SelectedItem = this.SourceTab;
            this.DocumentWorkspace.rsl(true);

            this.UpdateToolbarState();
            this.RefreshDetails(false);
            this.GetProjectSession().mmt();

            StatusPresenter.hzo();
        }

        public void ExitSourceMode()
        {
            if (!this.DocumentWorkspace.rsk())
            {
                return;
            }

            this.DocumentWorkspace.rsl(false);
            this.MainTabs.SelectedItem = this.ModelTab;

            this.UpdateToolbarState();
            this.RefreshDetails(false);
            this.GetProjectSession().mmt();

            StatusPresenter.hzn();
        }

        public void EnterBrowseMode()
        {
            // These are the same steps as EnterSourceMode, using rsv/rsw and BrowseTab, except
            // that the mode is set before the tab is selected.
            if (this.DocumentWorkspace.rsv())
            {
                return;
            }

            this.DocumentWorkspace.rsw(true);
            this.MainTabs.SelectedItem = this.BrowseTab;

            this.UpdateToolbarState();
            this.RefreshDetails(false);
            this.GetProjectSession().mmt();

            StatusPresenter.hzo();
        }

        public void ExitBrowseMode()
        {
            if (!this.DocumentWorkspace.rsv())
            {
                return;
            }

            this.DocumentWorkspace.rsw(false);
            this.MainTabs.SelectedItem = this.ModelTab;

            this.UpdateToolbarState();
            this.RefreshDetails(false);
            this.GetProjectSession().mmt();

            StatusPresenter.hzn();
        }

        public void ShowWorkspaceTable()
        {
            // tab visibility
            WpfUtil.SetVisibility(false, new UIElement[]
                {
                    this.HomeTab,
                    this.ModelTab,
                    this.ProjectTab,
                    this.DataTab,
                    this.SourceTab,
                    this.BrowseTab
                });

            WpfUtil.SetVisibility(true, new UIElement[] { this.TableTab });

            this.MainTabs.SelectedItem = this.TableTab;

            // table tools are only shown for workspace tables
            WpfUtil.SetVisibility(this.DocumentWorkspace.rrv() is Morph.Controls.Workspace.WorkspaceTableControl, new UIElement[]
                {
                    this.TopRule,
                    this.BottomRule,
                    this.SideRule,
                    this.TableToolbar,
                    this.ColumnButton,
                    this.RowButton,
                    this.ReadOnlyCheck,
                    this.FilterButton,
                    this.SortButton
                });
        }

        public void ShowStartPage()
        {
            // tab visibility
            WpfUtil.SetVisibility(true, new UIElement[]
                {
                    this.HomeTab,
                    this.ModelTab,
                    this.ProjectTab,
                    this.DataTab,
                    this.SourceTab,
                    this.BrowseTab
                });

            WpfUtil.SetVisibility(false, new UIElement[] { this.TableTab });

            this.MainTabs.SelectedItem = this.ModelTab;

            StatusPresenter.hzs();
        }

        private void OnReadOnlyChecked(object sender, RoutedEventArgs e)
        {
            // When dnr().bom() is true, read-only cannot be switched on: the box is unticked again
            // and a message is shown. Unticking raises OnReadOnlyUnchecked, which checks bom()
            // again and does nothing, so the revert does not reach rkr.agfu(false).
            if (LicenseManager.dnr().bom())
            {
                this.ReadOnlyCheck.IsChecked = false;
                Dialogs.hpm(LocalizeExtension.Localize(this, Resources.ayv(-1667673547)), this);
                return;
            }

            this.DocumentWorkspace.rkr.agfu(true);
            this.DocumentWorkspace.rkr.agfc().ytt();
        }

        private void OnReadOnlyUnchecked(object sender, RoutedEventArgs e)
        {
            // While bom() is true, unchecking leaves rkr untouched. That covers the programmatic
            // revert in OnReadOnlyChecked.
            if (!LicenseManager.dnr().bom())
            {
                this.DocumentWorkspace.rkr.agfu(false);
            }
        }

        public void RefreshReadOnlyCheck()
        {
            // The handlers are detached while IsChecked is synced from rkr.agft(), so the sync
            // doesn't call agfu or show the license message. They are reattached afterwards for
            // user clicks.
            this.ReadOnlyCheck.Checked -= new RoutedEventHandler(this.OnReadOnlyChecked);
            this.ReadOnlyCheck.Unchecked -= new RoutedEventHandler(this.OnReadOnlyUnchecked);
            this.ReadOnlyCheck.IsChecked = this.DocumentWorkspace.rkr.agft();
            this.ReadOnlyCheck.Checked += new RoutedEventHandler(this.OnReadOnlyChecked);
            this.ReadOnlyCheck.Unchecked += new RoutedEventHandler(this.OnReadOnlyUnchecked);
        }

        public bool GetIsEditorMaximized()
        {
            return this.editorMaximized;
        }

        private void SetIsEditorMaximized(bool value)
        {
            this.editorMaximized = value;
        }

        public void MaximizeEditor()
        {
            if (this.GetIsEditorMaximized())
            {
                return;
            }

            ProjectHandle handle;
            // ChangeLogPrompt.uom must return true before anything changes; otherwise the layout
            // stays as it was and editorMaximized stays false.
            if (!ChangeLogPrompt.uom(out handle, this))
            {
                return;
            }

            // DocumentWorkspace is hidden along with the tabs, so only EditorTab and the editor
            // row remain.
            WpfUtil.SetVisibility(false, new UIElement[]
                {
                    this.HomeTab,
                    this.ModelTab,
                    this.ProjectTab,
                    this.DataTab,
                    this.SourceTab,
                    this.BrowseTab,
                    this.DocumentWorkspace
                });

            WpfUtil.SetVisibility(true, new UIElement[] { this.EditorTab });

            this.SetIsEditorMaximized(true);

            // the editor takes the whole window
            this.EditorRow.Height = new GridLength(1, GridUnitType.Star);
            // MaximizeTabs and RestoreTabs use these same three rows with the same heights, but
            // they track their own flag. Whichever restore runs resets the rows for both.
            this.ContentRow.Height = new GridLength(0);
            this.StatusRow.Height = new GridLength(0);

            this.MainTabs.SelectedItem = this.EditorTab;

            // ProjectEditorPanel.afnz runs only after EditorTab is selected.
            this.ProjectEditorPanel.afnz();
        }

        public void RestoreEditor()
        {
            if (!this.GetIsEditorMaximized())
            {
                return;
            }

            WpfUtil.SetVisibility(true, new UIElement[]
                {
                    this.HomeTab,
                    this.ModelTab,
                    this.ProjectTab,
                    this.DataTab,
                    this.SourceTab,
                    this.BrowseTab,
                    this.DocumentWorkspace
                });

            WpfUtil.SetVisibility(false, new UIElement[] { this.EditorTab });

            this.SetIsEditorMaximized(false);

            // restore the default row heights
            this.EditorRow.Height = new GridLength(100);
            this.ContentRow.Height = new GridLength(1, GridUnitType.Star);
            this.StatusRow.Height = GridLength.Auto;

            // ModelTab is always selected on restore, whatever tab was selected before
            // MaximizeEditor.
            this.MainTabs.SelectedItem = this.ModelTab;
        }

        private void OnFileDropped(object sender, bf e)
        {
            // The drop location is passed through OpenFileAsync to rob when the dropped file
            // becomes an action. Project files ignore it.
            this.OpenFileAt(e.blj(), e.Location);
        }

        private void OnWorkspaceChanged(object sender, EventArgs e)
        {
            // Any workspace change refreshes the status bar and the toolbar, including the Delete
            // gesture swap in UpdateToolbarState.
            this.RefreshDetails(false);
            this.UpdateToolbarState();
            StatusPresenter.iad();
        }

        private void OnEditorOpened(object sender, EventArgs e)
        {
            StatusPresenter.hzo();
        }

        private void OnEditorClosed(object sender, EventArgs e)
        {
            // hzn is skipped when Home, Browse or Source is selected. For those tabs OnTabChanging
            // calls hzo, so closing an editor there keeps the status the tab chose.
            if (!HelperUtil.IsOneOf(this.MainTabs.SelectedItem, new object[] { this.HomeTab, this.BrowseTab, this.SourceTab }))
            {
                StatusPresenter.hzn();
            }
        }

        private void OnTabChanging(object sender, CurrentChangingEventArgs e)
        {
            // CurrentChanging can fire while tab containers are still being generated. Such early
            // changes pass through with no editor checks.
            if (this.MainTabs.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            // SelectedItem already holds the tab being switched to, while Items.CurrentItem still
            // holds the one being left. The revert below depends on that.
            TabItem newTab = (TabItem)this.MainTabs.SelectedItem;
            // Both vetoes are evaluated every time, so mno(true) runs even when rmd() would refuse
            // anyway.
            bool? closed = this.GetProjectSession().mno(true);
            bool canLeave = this.DocumentWorkspace.rmd();

            // revert the selection when the open editors refuse to close
            if (closed == false || !canLeave)
            {
                e.Cancel = true;
                // Cancelling alone isn't enough, since SelectedItem has already moved. It is set
                // back to CurrentItem, the view is refreshed and focus returns to the restored
                // tab.
                this.MainTabs.SelectedItem = this.MainTabs.Items.CurrentItem;
                this.MainTabs.Items.Refresh();
                WpfUtil.FocusSelectedItem(this.MainTabs);
                return;
            }

            this.MainTabs.SelectedItem = newTab;
            ((TabItem)this.MainTabs.SelectedItem).Focus();

            // The Home tab fills the window. Every other tab restores the normal rows, with false
            // so the tab the user picked stays selected rather than ModelTab.
            if (newTab == this.HomeTab)
            {
                this.MaximizeTabs();
            }
            else
            {
                this.RestoreTabs(false);
            }

            // Each old mode is read just before it is overwritten. Example: leaving SourceTab for
            // ModelTab, wasSourceMode is true, rsl(false) makes rsk() false, and the mismatch
            // triggers the refresh below.
            bool wasBrowseMode = this.DocumentWorkspace.rsv();
            this.DocumentWorkspace.rsw(newTab == this.BrowseTab);
            bool wasSourceMode = this.DocumentWorkspace.rsk();
            this.DocumentWorkspace.rsl(newTab == this.SourceTab);

            this.UpdateToolbarState();

            // Details and mmt are refreshed only when source or browse mode actually flipped and a
            // project exists. Tab switches within the same mode skip the work.
            if ((this.DocumentWorkspace.rsk() != wasSourceMode || this.DocumentWorkspace.rsv() != wasBrowseMode) && this.GetCurrentProject() != null)
            {
                this.RefreshDetails(false);
                this.GetProjectSession().mmt();
            }

            // hzo is used for browse mode, source mode and the maximized Home tab, and hzn for
            // everything else. OnEditorClosed and the mode methods keep that same split.
            if (this.DocumentWorkspace.rsv() || this.DocumentWorkspace.rsk() || this.GetIsTabsMaximized())
            {
                StatusPresenter.hzo();
                return;
            }

            StatusPresenter.hzn();
        }

        private bool CanCreateTable()
        {
            // Tables can't be created in source or browse mode. NewTable checks this again because
            // it is also reached without CanExecute.
            return !this.DocumentWorkspace.rsk() && !this.DocumentWorkspace.rsv();
        }

        private void NewTable()
        {
            if (!this.CanCreateTable())
            {
                return;
            }

            // rru(false) runs and ModelTab is selected before NewModelPanel.abqq is called.
            this.DocumentWorkspace.rru(false);
            this.MainTabs.SelectedItem = this.ModelTab;
            this.NewModelPanel.abqq();
        }

        public Project GetCurrentProject()
        {
            return this.project;
        }

        public void SetCurrentProject(Project value)
        {
            // The canvas controller is told through vuo on every assignment, even when the same
            // project is set again.
            this.project = value;
            this.GetCanvasController().vuo(this.project);
        }

        public Module GetSelectedModule()
        {
            // Returns null when there is no project, so callers that read AutoRun test for null
            // first.
            return this.project?.SelectedModule;
        }

        public void SetSelectedModule(Module module)
        {
            // vuf runs only on a real change, so selecting the current module again does not
            // reload the canvas. With no project the call is ignored.
            if (this.project != null && this.project.SelectedModule != module)
            {
                this.project.SelectedModule = module;
                this.GetCanvasController().vuf(module);
            }
        }

        public void NewProject(bool restoreTabs)
        {
            // A declined or cancelled save prompt leaves the current project in place.
            if (!this.ConfirmSaveChanges())
            {
                return;
            }

            Logger.ehf();
            // AutoRun of the outgoing module is stopped before it is replaced. LoadProject and
            // OnRecentFileClick do the same.
            if (this.GetSelectedModule() != null && this.GetSelectedModule().AutoRun)
            {
                AutoRunService.gqu();
            }

            // Every project this class creates, new or loaded, gets its DataTypesMap from
            // AppHost.hni(). OnProjectLoaded then pushes it to the workspace.
            Project newProject = new Project { DataTypesMap = AppHost.hni() };
            this.SetCurrentProject(newProject);
            this.OnProjectLoaded(restoreTabs);
        }

        public bool OpenProject()
        {
            if (!this.ConfirmSaveChanges())
            {
                return false;
            }

            // display open file dialog
            string fileName = FileDialogService.dvy(LocalizeExtension.Localize(this, Resources.ayv(-1667673201)), Resources.ayv(-1667659170), Resources.ayv(-1667659181), null, true, this);
            // The save prompt has already run, so LoadProject gets confirmSave false. A cancelled
            // dialog returns null, which gives false without loading.
            return fileName != null && this.LoadProject(fileName, false);
        }

        public bool SaveProject(bool saveAs)
        {
            try
            {
                int originalVersion;
                // The version check applies only when OriginalVersion parses as an int. Example:
                // original 3, current 5, so VersionChecker.abos is asked and a refusal cancels the
                // save. A current version that isn't an int makes int.Parse throw, which the catch
                // turns into the error dialog.
                if (int.TryParse(this.GetCurrentProject().OriginalVersion, out originalVersion))
                {
                    int currentVersion = int.Parse(ContractsUtil.GetProjectVersion());
                    if (originalVersion < currentVersion &&
                        !VersionChecker.abos(new Version(this.GetCurrentProject().AppVersion), WpfUtil.GetApplicationVersion(), this))
                    {
                        return false;
                    }
                }

                // ask for the location when saving as or when the project has never been saved
                string filePath = null;
                if (!saveAs && !string.IsNullOrEmpty(this.GetCurrentProject().FilePath))
                {
                    filePath = this.GetCurrentProject().FilePath;
                }
                else
                {
                    filePath = FileDialogService.dvz(Resources.ayv(-1667673190), Resources.ayv(-1667659170), Resources.ayv(-1667659181), this.GetCurrentProject().FilePath, true, this);
                }

                if (filePath == null)
                {
                    return false;
                }

                Logger.ehi(this.GetCurrentProject(), filePath, saveAs);

                // The wait cursor covers only SaveFile. If SaveFile throws, the catch block clears
                // the cursor.
                Mouse.OverrideCursor = Cursors.Wait;
                this.GetCurrentProject().SaveFile(filePath);
                Mouse.OverrideCursor = null;

                // IsChanged is cleared only after SaveFile returns. A failed save leaves the
                // project marked changed, so ConfirmSaveChanges will still prompt.
                this.GetCurrentProject().IsChanged = false;

                // dyc receives the saved path, the same call LoadProject makes after a successful
                // load. The title then picks up the new file name.
                AppHost.hkc().dyc(filePath);
                this.UpdateTitle();
                this.GetProjectSession().mmt();

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including from the version check or the dialogs above, ends here
                // with a logged error, a message and a false result.
                Mouse.OverrideCursor = null;

                // log exceptions
                Logger.ekx(ex, null);

                Dialogs.hpn(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667673180)), ex.Message), this);

                return false;
            }
        }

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

            // hpp gives three answers. True saves and returns the save's result, false discards
            // the changes and continues, and null cancels the caller. Example: the user picks save
            // but cancels the file dialog, so SaveProject returns false and so does this method.
            bool? answer = Dialogs.hpp(LocalizeExtension.Localize(this, Resources.ayv(-1667673110)), this);
            if (answer == true)
            {
                return this.SaveProject(false);
            }

            if (answer == false)
            {
                return true;
            }

            return false;
        }

        public bool LoadProject(string filePath, bool confirmSave)
        {
            try
            {
                // Callers that already prompted, such as OpenProject, OnRecentFileClick and
                // OpenFileAsync, pass false to avoid a second prompt.
                if (confirmSave && !this.ConfirmSaveChanges())
                {
                    return false;
                }

                if (this.GetSelectedModule() != null && this.GetSelectedModule().AutoRun)
                {
                    AutoRunService.gqu();
                }

                Mouse.OverrideCursor = Cursors.Wait;

                Logger.ehg(filePath);

                Project loadedProject = new Project();
                // ReadFile returns problems it didn't fail on. They are shown only after the
                // project is installed, and a thrown exception goes to the catch instead.
                List<string> errors = loadedProject.ReadFile(filePath, true);
                loadedProject.DataTypesMap = AppHost.hni();

                // must be computed before the canvas is built as it uses the action counters
                loadedProject.UpdateUncalculatedActionCounter(loadedProject.StartModule);

                // The new project replaces the old one only after reading succeeded and the action
                // counter was computed.
                this.SetCurrentProject(loadedProject);
                AppHost.hkc().dyc(filePath);

                this.OnProjectLoaded(true);

                Mouse.OverrideCursor = null;

                // Non-fatal read problems are listed in their own dialog, and the method still
                // returns true.
                if (!CollectionUtil.IsListNullOrEmpty(errors))
                {
                    dje_zMLJLJTXE8EFTLCK43ME3Q_ejd.yhm(errors, this);
                }

                return true;
            }
            catch (Exception ex)
            {
                // On failure the path is dropped from the recent list and an empty project is
                // installed, so the window is never left without a project. OnProjectLoaded(false)
                // keeps the current tab layout.
                Mouse.OverrideCursor = null;

                // log exceptions
                Logger.ekx(ex, null);

                // remove from last files
                AppHost.hkc().dye(filePath);

                Dialogs.hpn(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667673305)), ex.Message), this);

                this.SetCurrentProject(new Project { DataTypesMap = AppHost.hni() });
                this.OnProjectLoaded(false);

                return false;
            }
        }

        private void OnProjectLoaded(bool restoreTabs)
        {
            // The workspace is reset (rru, then rsi().oke) before the clipboard service, status
            // presenter and cache service are cleared.
            this.DocumentWorkspace.rru(false);
            this.DocumentWorkspace.rsi().oke();

            ClipboardService2.kgl();
            StatusPresenter.hzp();
            CacheService.jfh();

            this.UpdateTitle();
            this.UpdateToolbarState();

            // rkp is handed the workspace's rnf() only after the title and toolbar reflect the new
            // project.
            this.DocumentWorkspace.rkp.abjc(this.DocumentWorkspace.rnf());

            this.RefreshDetails(false);
            // mnn(false) and mmt run after RefreshDetails, the same pair that follows other
            // project-wide changes.
            this.GetProjectSession().mnn(false);
            this.GetProjectSession().mmt();

            // rsi().okd runs only while source mode is on.
            if (this.DocumentWorkspace.rsk())
            {
                this.DocumentWorkspace.rsi().okd();
            }

            // NewProject passes its own flag, LoadProject passes true, and a failed load passes
            // false.
            if (restoreTabs)
            {
                this.RestoreTabs(true);
            }
        }

        public void LoadStartupProject()
        {
            // OpenRecentFromFinder runs through BackgroundRunner.jwy. It uses LoadProject with
            // confirmSave true, so unsaved work is still prompted for.
            BackgroundRunner.jwy(new Action(this.OpenRecentFromFinder), true, null);
        }

        public void OpenModuleByKey(string key, Morph.CSContracts.InputState.InputState state)
        {
            // Lookup is by key. A missing module shows a message with the key in double quotes and
            // nothing else changes.
            Module module = ((XmlPersistableKeyedCollection<string, Module>)this.GetCurrentProject().Modules).FindByKey(key);
            if (module != null)
            {
                this.GetCanvasController().vuf(module);
                // A null state only switches the canvas to the module and leaves parameters as
                // they are.
                if (state != null)
                {
                    this.ApplyInputParameters(module, state.Parameters);
                }
            }
            else
            {
                Dialogs.hpn(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667673238)), StringUtil.InDoubleQuotes(key)), this);
            }
        }

        public void OpenFileAt(string filePath, Point? location)
        {
            Logger.ejw(filePath);
            // OpenFileAsync is async void, so this returns before the file is opened and errors
            // from it aren't seen here.
            this.OpenFileAsync(filePath, false, location, null);
        }

        private void OpenInitialProject()
        {
            // The startup file is opened only when kaq() is true and kai() names a file.
            // RestoreInputState is the callback, and it runs only when that file loads as a
            // project. Otherwise a new project is made with the current tabs kept.
            if (AppHost.hjw().kaq() && !string.IsNullOrEmpty(AppHost.hjw().kai()))
            {
                this.RestoreTabs(true);
                this.OpenFileAsync(AppHost.hjw().kai(), true, null, new Action(this.RestoreInputState));
                return;
            }

            this.NewProject(false);
        }

        private void RestoreInputState()
        {
            // With no restore file named by kay(), nothing is restored.
            if (string.IsNullOrEmpty(AppHost.hjw().kay()))
            {
                return;
            }

            try
            {
                Morph.CSContracts.InputState.InputState state = new Morph.CSContracts.InputState.InputState();
                state.ReadFile(AppHost.hjw().kay());

                // StartModule is used unless the state names a module. A named module that can't
                // be found stops the restore with a message, and the restore file is kept.
                Module module = this.GetCurrentProject().StartModule;
                if (!string.IsNullOrEmpty(state.ModuleName))
                {
                    module = ((XmlPersistableKeyedCollection<string, Module>)this.GetCurrentProject().Modules).FindByKey(state.ModuleName);
                    if (module == null)
                    {
                        Dialogs.hpn(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667673238)), StringUtil.InDoubleQuotes(state.ModuleName)), this);
                        return;
                    }
                    this.GetCanvasController().vuf(module);

                    if (!string.IsNullOrEmpty(state.ModelObjectName))
                    {
                        ModelObject modelObject = module.ModelObjects.FindByKey(state.ModelObjectName);
                        this.DocumentWorkspace.rmy(modelObject);

                        // An action is selected only when the object is a Table and the position
                        // lies inside its action list, bounds included. Example: 3 actions, so
                        // positions 0 to 2 select and 3 is skipped.
                        if (state.ActionPosition > -1)
                        {
                            Table table = modelObject as Table;
                            if (table != null && NumberUtil.IsBetween<int>(state.ActionPosition, 0, ((ModelObject)table).Actions.Count - 1, true, true))
                            {
                                this.DocumentWorkspace.rnp(((ModelObject)table).Actions[state.ActionPosition], true);
                            }
                        }
                    }
                }
                else
                {
                    this.GetCanvasController().vuf(module);
                }

                // Parameters are applied last, to whichever module was chosen. The restore file is
                // deleted only when everything above succeeded, because an exception jumps past
                // the delete to the catch.
                this.ApplyInputParameters(module, state.Parameters);

                // delete restore file
                FileSystemUtil.DeleteTempFileIfExists(AppHost.hjw().kay(), true);
            }
            catch (Exception ex)
            {
                // log exceptions
                Logger.ekx(ex, null);

                // The restore file is left in place on failure.
                Dialogs.hpn(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672946)), ex.Message), this);
            }
        }

        private void ApplyInputParameters(Module module, InputParameterCollection inputParameters)
        {
            // An empty input list changes nothing, and mnr is not called.
            if (!inputParameters.Any())
            {
                return;
            }

            // Work is done on a clone, so the module's parameters stay untouched unless
            // ParameterApplier.unx accepts the changes.
            ParameterCollection parameters = module.Parameters.Clone();
            StringBuilder errors = new StringBuilder();
            List<ParameterRecord> changes = new List<ParameterRecord>();

            foreach (InputParameter inputParameter in inputParameters)
            {
                ParameterBase parameter = parameters.FindByName(inputParameter.Name);
                if (parameter == null)
                {
                    errors.AppendLine(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672907)), ContractsUtil.ParameterName(inputParameter.Name)));
                }
                else if (parameter.IsCalculated)
                {
                    errors.AppendLine(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672879)), ContractsUtil.ParameterName(inputParameter.Name)));
                }
                else if (inputParameter.Result != null)
                {
                    string oldValue = parameter.Value;
                    try
                    {
                        // If Deconstruct throws, its message is kept and a change is still
                        // recorded with the old value and whatever Value holds now. The error
                        // makes the whole batch be rejected below.
                        parameter.Deconstruct(inputParameter.Result);
                    }
                    catch (Exception ex)
                    {
                        // notify user about the issue
                        errors.AppendLine(ex.Message);
                    }

                    changes.Add(new ParameterRecord(parameter.Name, oldValue, parameter.Value));
                }
                else
                {
                    errors.AppendLine(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667673052)), inputParameter.Name));
                }
            }

            // Any error rejects every change and only the message is shown. With no errors, each
            // input produced one change record, so unx always gets at least one.
            string errorText = errors.ToString();
            if (!string.IsNullOrEmpty(errorText))
            {
                Dialogs.hpn(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672997)), errorText), this);
            }
            else if (ParameterApplier.unx(changes, module, this))
            {
                DialogLauncher.adhn(module, parameters);
            }

            this.GetProjectSession().mnr();
        }

        public async void OpenFileAsync(string filePath, bool isStartup, Point? location, Action onOpened)
        {
            // determine file type
            string extension = Path.GetExtension(filePath).ToLower();

            // The lowercased extension is compared to the same id that OpenProject and SaveProject
            // pass to the file dialogs, so that branch loads a project.
            if (extension == Resources.ayv(-1667659170))
            {
                // At startup no prompt is needed. A failed startup load falls back to a new
                // project, so the window always ends with one.
                if (!isStartup && !this.ConfirmSaveChanges())
                {
                    return;
                }

                if (!this.LoadProject(filePath, false))
                {
                    // start with an empty project if the startup project can't be opened
                    if (isStartup)
                    {
                        this.NewProject(true);
                    }
                    return;
                }

                // only run the callback if the project was opened
                onOpened?.Invoke();
                return;
            }

            // A second extension is handed whole to FileTaskRunner.aeax, after a new project at
            // startup.
            if (extension == Resources.ayv(-1667681217))
            {
                if (isStartup)
                {
                    this.NewProject(true);
                }

                // FromCurrentSynchronizationContext queues the work on the UI thread, so it runs
                // later but not in parallel. Exceptions it throws surface at this await in an
                // async void method and are not caught here.
                await Task.Factory.StartNew(
                    new Action(() => FileTaskRunner.aeax(filePath, this)),
                    CancellationToken.None,
                    TaskCreationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
                return;
            }

            if (isStartup)
            {
                this.NewProject(true);
            }

            // Any other file becomes an action. Source mode is left first, so the action is added
            // to the model view.
            this.ExitSourceMode();

            // ActionFactory.bnf also runs on the UI context. A null result means the file couldn't
            // be turned into an action, and nothing is added.
            ActionBase action = await Task.Factory.StartNew(
                () => ActionFactory.bnf(filePath, this.GetCurrentProject(), this.GetSelectedModule()),
                CancellationToken.None,
                TaskCreationOptions.None,
                TaskScheduler.FromCurrentSynchronizationContext());
            if (action != null)
            {
                action.IsEdited = true;
                // The file name becomes the action's caption and the drop location its position.
                // Startup opens pass isStartup as the last argument.
                this.DocumentWorkspace.rob(action, location, Path.GetFileName(filePath), false, isStartup);
            }
        }

        public void UpdateTitle()
        {
            string fileName = string.Empty;
            if (this.GetCurrentProject() != null)
            {
                // The title is the file name (or the untitled text) plus a separator, then the
                // product name, then the license info with its own separator only when that info
                // isn't empty.
                fileName = (string.IsNullOrEmpty(this.GetCurrentProject().FileName) ? Resources.ayv(-1667672697) : this.GetCurrentProject().FileName) + Resources.ayv(-1667753934);
            }

            string licenseInfo = LicenseManager.dnr().boq();
            this.Title = fileName + WpfUtil.GetApplicationProductName() +
                (!string.IsNullOrEmpty(licenseInfo) ? Resources.ayv(-1667715335) : string.Empty) + licenseInfo;
        }

        private void ToggleAutoRun()
        {
            // This needs a selected module and project; there is no null check. The project is
            // marked changed because AutoRun is part of the saved module.
            this.GetSelectedModule().AutoRun = !this.GetSelectedModule().AutoRun;
            this.GetCurrentProject().IsChanged = true;
            this.UpdateToolbarState();

            if (this.GetSelectedModule().AutoRun)
            {
                AutoRunService.gqs();
                return;
            }

            AutoRunService.gqu();
        }

        public void ApplyModuleVisibility(bool debug)
        {
            // The debug flag chosen by OnCommandExecuted is logged and passed on to
            // AutoRunService.gqq with the selected module.
            Logger.ejm(this.GetSelectedModule().DisplayName, debug);
            AutoRunService.gqq(this.GetSelectedModule(), debug);
        }

        private void GenerateDocumentation()
        {
            // The save prompt, checks and process launch all happen in GenerateDocumentationCore,
            // run through BackgroundRunner.jwy.
            BackgroundRunner.jwy(new Action(this.GenerateDocumentationCore), true, null);
        }

        public void EditThumbnail()
        {
            try
            {
                // The model is cloned before the editor sees it. The change is kept only when the
                // editor returns a result that differs from the clone.
                Thumbnail oldThumbnail = this.GetCurrentProject().ThumbnailModel.Clone();
                Thumbnail newThumbnail = ThumbnailEditor.zzt(this.GetCurrentProject().ThumbnailModel, this);
                if (newThumbnail != null && !oldThumbnail.Equals(newThumbnail))
                {
                    Logger.ehj();

                    // The old and new thumbnails are registered with ClipboardService2.kgg, the
                    // service whose kgh and kgi UndoAction and RedoAction call. Then the model and
                    // its cached image are replaced.
                    ClipboardService2.kgg(new ThumbnailChange(newThumbnail, oldThumbnail));

                    // assign project thumbnail model to save in the project file
                    this.GetCurrentProject().ThumbnailModel = newThumbnail;

                    // cache the image in case that the project is saved
                    this.GetCurrentProject().Thumbnail = ThumbnailConverter.bpv(newThumbnail);
                }
            }
            catch (Exception ex)
            {
                AppHost.hlx(ex, LocalizeExtension.Localize(this, Resources.ayv(-1667672682)));
            }
        }

        private bool CanExportModel()
        {
            // CanExportModel and CanOpenFolder test the same conditions: a project with model
            // objects.
            return this.GetCurrentProject() != null && this.GetCurrentProject().HasModelObjects;
        }

        private bool CanOpenFolder()
        {
            return this.GetCurrentProject() != null && this.GetCurrentProject().HasModelObjects;
        }

        private void ExportModel()
        {
            if (!this.CanExportModel())
            {
                return;
            }

            // ask the user to save first, if the project is new or has been changed
            if (string.IsNullOrEmpty(this.GetCurrentProject().FilePath) || this.GetCurrentProject().IsChanged)
            {
                if (!Dialogs.hpo(LocalizeExtension.Localize(this, Resources.ayv(-1667672669)), this))
                {
                    return;
                }

                // SaveProject(false) still opens the file dialog for a never-saved project.
                // Cancelling it aborts the export.
                if (!this.SaveProject(false))
                {
                    return;
                }
            }

            // The export runs only after the project is saved and unchanged, so ExportReport works
            // from what is on disk.
            BackgroundRunner.jwy(new Action(this.ExportReport), true, null);
        }

        public void StartImportDataset()
        {
            BackgroundRunner.jwy(new Action(this.ImportDatasetCore), true, null);
        }

        public void LoadDataset()
        {
            this.RestoreTabs(true);

            // Open editors must close before the picker opens. An explicit false from mno aborts
            // the load.
            bool? closed = this.GetProjectSession().mno(true);
            if (closed == false)
            {
                return;
            }

            Morph.FSContracts.Dataset dataset = DatasetPicker.aadn(this);
            if (dataset != null)
            {
                // RestoreTabs(true) runs again after the picker closes and before the dataset is
                // handed to rog.
                this.RestoreTabs(true);
                this.DocumentWorkspace.rog(dataset);
            }
        }

        private void OpenProjectFolder()
        {
            // ask the user to save first, if the project is new or has been changed
            if (string.IsNullOrEmpty(this.GetCurrentProject().FilePath) || this.GetCurrentProject().IsChanged)
            {
                if (!Dialogs.hpo(LocalizeExtension.Localize(this, Resources.ayv(-1667672822)), this))
                {
                    return;
                }

                if (!this.SaveProject(false))
                {
                    return;
                }
            }

            // This opens the folder for AppHost.hle().FilePath, after the same save prompt
            // ExportModel uses.
            FolderOpener.bcg(AppHost.hle().FilePath);
        }

        private void OpenSettings()
        {
            Logger.ejv(Resources.ayv(-1667672747));
            AppHost.hks().ewv();
        }

        private void OpenExtensions()
        {
            PluginDialog.adlh(null);
        }

        private void OpenPlugins()
        {
            ExtensionsDialog.agbw(this);
        }

        private void ShowIssues(bool warnings)
        {
            // The flag picks warnings (true) or errors (false). The four status-bar handlers below
            // map to it that way.
            ModelObjectEditor.mrh(this.GetSelectedModule(), warnings, true, this.GetCurrentProject(), AppHost.hlm(), (string)null);
        }

        private void ShowAlternateFind()
        {
            StatusPresenter.hzt(null);
        }

        public void RefreshDetails(bool recalculate)
        {
            // This is called from many places before a project exists, so it does nothing until
            // one is set.
            if (this.GetCurrentProject() == null)
            {
                return;
            }

            string filePath = string.IsNullOrEmpty(this.GetCurrentProject().FilePath) ? Resources.ayv(-1667672697) : this.GetCurrentProject().FilePath;
            // The path is trimmed to the box's MaxWidth less 20. The full path becomes the tooltip
            // only when trimming changed the text.
            this.PathText.Text = WpfUtil.GetTrimmedPath(filePath, this.PathText.MaxWidth - 20, this.PathText.FontFamily, this.PathText.FontSize, this.PathText.Foreground);
            this.PathText.ToolTip = this.PathText.Text != filePath ? filePath : null;

            this.RefreshModuleInfo();
            this.RefreshSpaceInfo();

            // Outside browse mode the status bar shows editor details, and module/column/size
            // items are hidden. In browse mode the reverse applies.
            if (!this.DocumentWorkspace.rsv())
            {
                WpfUtil.SetVisibility(false, new UIElement[] { this.ColumnItem, this.ColumnSeparator, this.SizeItem, this.SizeSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { this.ModuleItem, this.ModuleSeparator });
                // FieldItem shows when there is no rnf(), which is the case that fills
                // DatasetCountText below.
                WpfUtil.SetVisibility(this.DocumentWorkspace.rnf() == null, new UIElement[] { this.FieldItem, this.TitleSeparator });
                // acad() returns -1 for no row, which hides RowItem. RefreshRowInfo checks the
                // same condition.
                WpfUtil.SetVisibility(this.DocumentWorkspace.rnf() != null && this.DocumentWorkspace.rnf().DataGrid.acad() > -1, new UIElement[] { this.RowItem, this.RowSeparator });
                WpfUtil.SetVisibility(this.DocumentWorkspace.rno() != null && this.DocumentWorkspace.rno().IsFirstInputCalculated, new UIElement[] { this.FirstInputItem, this.InputSeparator });
                // The second input item needs InputCount of exactly 2 and a calculated second
                // input.
                WpfUtil.SetVisibility(this.DocumentWorkspace.rno() != null && this.DocumentWorkspace.rno().InputCount == 2 && this.DocumentWorkspace.rno().IsSecondInputCalculated, new UIElement[] { this.SecondInputItem, this.SecondInputSeparator });
                WpfUtil.SetVisibility(this.DocumentWorkspace.rno() != null && this.DocumentWorkspace.rno().IsOutputValid, new UIElement[] { this.OutputItem, this.OutputSeparator });
                WpfUtil.SetVisibility(this.DocumentWorkspace.rsd() && this.DocumentWorkspace.rsh() != null, new UIElement[] { this.SelectionItem });

                if (this.DocumentWorkspace.rnf() != null)
                {
                    this.RefreshRowInfo();
                    this.TitleText.Text = this.DocumentWorkspace.rnf().Title;

                    if (this.DocumentWorkspace.rno() != null)
                    {
                        if (this.DocumentWorkspace.rno().IsFirstInputCalculated)
                        {
                            this.SetDatasetSize(this.FirstInputText, this.FirstInputIcon, LocalizeExtension.Localize(this, Resources.ayv(-1667672733)), this.DocumentWorkspace.rno().FirstInput.Dataset.Width, this.DocumentWorkspace.rno().FirstInput.Dataset.Length);
                        }

                        if (this.DocumentWorkspace.rno().SecondInput != null && this.DocumentWorkspace.rno().IsSecondInputCalculated)
                        {
                            this.SetDatasetSize(this.SecondInputText, this.SecondInputIcon, LocalizeExtension.Localize(this, Resources.ayv(-1667672719)), this.DocumentWorkspace.rno().SecondInput.Dataset.Width, this.DocumentWorkspace.rno().SecondInput.Dataset.Length);
                        }

                        this.RefreshOutputInfo(this.DocumentWorkspace.rno());
                        this.RefreshSelectionInfo();
                    }
                }
                else
                {
                    // This reads the selected module's action count, so it needs a selected module
                    // here.
                    this.DatasetCountText.Text = this.GetSelectedModule().Actions.Count.ToString();
                    WpfUtil.SetToolTip(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672420)), this.DatasetCountText.Text), new FrameworkElement[] { this.DatasetIcon, this.DatasetCountText });
                }
            }
            else
            {
                WpfUtil.SetVisibility(false, new UIElement[] { this.RowItem, this.RowSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { this.FieldItem, this.TitleSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { this.FirstInputItem, this.InputSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { this.SecondInputItem, this.SecondInputSeparator });
                WpfUtil.SetVisibility(false, new UIElement[] { this.OutputItem, this.OutputSeparator });

                // The column, size and module items show only when dsv() returns an object, and
                // their texts are then filled from it.
                WpfUtil.SetVisibility(this.GetServerStatusService().dsv() != null, new UIElement[]
                    {
                        this.ColumnItem,
                        this.ColumnSeparator,
                        this.SizeItem,
                        this.SizeSeparator,
                        this.ModuleItem,
                        this.ModuleSeparator
                    });

                if (this.GetServerStatusService().dsv() != null)
                {
                    this.TitleText.Text = this.GetServerStatusService().dsv().DisplayName;
                    this.LeftText.Text = string.Format(Resources.ayv(-1667672399), this.GetServerStatusService().dsv().Left, this.GetServerStatusService().dsv().Top);
                    this.SizeText.Text = string.Format(Resources.ayv(-1667672384), this.GetServerStatusService().dsv().Width, this.GetServerStatusService().dsv().Height);
                }
            }

            // ModuleItem is only made visible in the browse branch, and IsVisible is also false
            // when the window itself isn't shown. The title tooltip is therefore updated only for
            // a visible browse-mode title.
            if (this.ModuleItem.IsVisible)
            {
                // show the full title as a tooltip when it doesn't fit
                if (WpfUtil.DoesTextFit(this.TitleText.Text, this.TitleText.MaxWidth, this.TitleText.FontFamily, this.TitleText.FontSize, this.TitleText.Foreground))
                {
                    this.TitleText.ToolTip = null;
                }
                else
                {
                    this.TitleText.ToolTip = this.TitleText.Text;
                }
            }

            // With recalculate false, both counters redraw from the values stored on the project.
            this.RefreshUncalculatedCount(recalculate);
            this.RefreshErrorCounts(recalculate);
        }

        private void RefreshSpaceInfo()
        {
            // SourceText is cleared first, so a source that no longer applies leaves no stale
            // name.
            this.SourceText.Text = string.Empty;
            string description = string.Empty;

            // When bjn() is true, the name and description come from the selected server link, and
            // nothing is shown if none is selected. Otherwise, when bjp() returns a path, its file
            // name is shown and the full path is the description.
            if (SpaceService.bjn())
            {
                if (ServerLinkService.eci().SelectedServerLink != null)
                {
                    this.SourceText.Text = ServerLinkService.eci().SelectedServerLink.SelectedSpaceName ?? string.Empty;
                    description = StringUtil.LowercaseFirst(ServerLinkService.eci().SelectedServerLink.Description);
                }
            }
            else if (!string.IsNullOrEmpty(SpaceService.bjp()))
            {
                this.SourceText.Text = Path.GetFileName(SpaceService.bjp()) ?? string.Empty;
                description = SpaceService.bjp();
            }

            // tooltip
            WpfUtil.SetToolTip(string.IsNullOrEmpty(description) ?
                                   null :
                                   string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672368)), description),
                               new FrameworkElement[] { this.PathIcon, this.SourceText });
        }

        private void RefreshModuleInfo()
        {
            // Callers must ensure a project exists; RefreshDetails does. An empty name clears the
            // tooltip.
            string moduleName = this.GetCurrentProject().SelectedModule != null ? this.GetCurrentProject().SelectedModule.Name : string.Empty;
            this.ModuleText.Text = moduleName;

            // tooltip
            WpfUtil.SetToolTip(string.IsNullOrEmpty(moduleName) ?
                                   null :
                                   string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672334)), moduleName),
                               new FrameworkElement[] { this.ModuleIcon, this.ModuleText });
        }

        public void RefreshUncalculatedCount(bool recalculate)
        {
            // The counter is recomputed only on request, for the selected module. Otherwise the
            // stored count is shown.
            if (recalculate)
            {
                this.GetCurrentProject().UpdateUncalculatedActionCounter(this.GetSelectedModule());
            }

            // With a count of 0 the item is hidden and its text is left as it was.
            WpfUtil.SetVisibility(this.GetCurrentProject().UncalculatedActionCount > 0, new UIElement[] { this.UncalculatedItem });
            if (this.GetCurrentProject().UncalculatedActionCount > 0)
            {
                this.UncalculatedText.Text = this.GetCurrentProject().UncalculatedActionCount.ToString();
                this.UncalculatedIcon.ToolTip = string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672549)), ContractsUtil.QuantityString(this.GetCurrentProject().UncalculatedActionCount, LocalizeExtension.Localize(this, Resources.ayv(-1667672544))));
            }
        }

        public void RefreshErrorCounts(bool recalculate)
        {
            if (recalculate)
            {
                // Recalculating builds an engine Model of the selected module and stores the error
                // and warning counts on the project. That keeps them for later calls with false.
                Morph.Engine.Model model = new Morph.Engine.Model(this.GetSelectedModule());
                var errors = Morph.Engine.ModelServices.CollectErrors(model);
                var warnings = Morph.Engine.ModelServices.CollectWarnings(model);
                this.GetCurrentProject().ErrorCount = errors.Length;
                this.GetCurrentProject().WarningCount = warnings.Length;
            }

            // Link texts are only rewritten when their count is above 0. A zero count hides the
            // item instead, so stale text never shows.
            if (this.GetCurrentProject().ErrorCount > 0)
            {
                this.ErrorLink.LinkText = ContractsUtil.QuantityString(this.GetCurrentProject().ErrorCount, LocalizeExtension.Localize(this, Resources.ayv(-1667629988)));
                this.ErrorIcon.ToolTip = ContractsUtil.QuantityString(this.GetCurrentProject().ErrorCount, LocalizeExtension.Localize(this, Resources.ayv(-1667672523)));
            }

            if (this.GetCurrentProject().WarningCount > 0)
            {
                // The link text goes through QuantityWithPlus with 99, while the tooltip uses
                // QuantityString with the full count.
                this.WarningLink.LinkText = ContractsUtil.QuantityWithPlus(this.GetCurrentProject().WarningCount, 99, LocalizeExtension.Localize(this, Resources.ayv(-1667629625)));
                WpfUtil.SetToolTip(ContractsUtil.QuantityString(this.GetCurrentProject().WarningCount, LocalizeExtension.Localize(this, Resources.ayv(-1667629625))), new FrameworkElement[] { this.WarningIcon, this.WarningLink });
            }

            WpfUtil.SetVisibility(this.GetCurrentProject().ErrorCount > 0 || this.GetCurrentProject().WarningCount > 0, new UIElement[] { this.ErrorItem });
            // NoErrorsText shows whenever there are no errors, even while warnings are shown.
            WpfUtil.SetVisibility(this.GetCurrentProject().ErrorCount == 0, new UIElement[] { this.NoErrorsText });
            WpfUtil.SetVisibility(this.GetCurrentProject().ErrorCount > 0, new UIElement[] { this.ErrorIcon, this.ErrorLink });
            WpfUtil.SetVisibility(this.GetCurrentProject().WarningCount > 0, new UIElement[] { this.WarningItem });
        }

        private void SetDatasetSize(TextBlock text, Image icon, string caption, int width, int length)
        {
            // The width and length are formatted with the same number format id used by the row,
            // output and selection texts.
            text.Text = width.ToString(Resources.ayv(-1667696307)) + Resources.ayv(-1667672507) + length.ToString(Resources.ayv(-1667696307));
            WpfUtil.SetToolTip(caption + Resources.ayv(-1667747849) + ContractsUtil.QuantityString(width, LocalizeExtension.Localize(this, Resources.ayv(-1667723241))) + Resources.ayv(-1667715335) + ContractsUtil.QuantityString(length, LocalizeExtension.Localize(this, Resources.ayv(-1667675643))), new FrameworkElement[] { icon, text });
        }

        private void RefreshOutputInfo(ActionBase action)
        {
            if (!action.IsOutputValid)
            {
                return;
            }

            // IndexOf gives the action's place in its table. Position 0, or -1 when absent, never
            // highlights.
            int position = ((ModelObject)action.Table).Actions.IndexOf(action);
            Morph.FSContracts.Dataset output = action.FirstOutput.Dataset;

            // highlight counts that differ from the input
            bool fieldsChanged = false;
            bool lengthChanged = false;
            if (action.InputCount > 0 && action.IsFirstInputCalculated)
            {
                // A count is highlighted only when it differs from the first input. Example: 10
                // input fields, 8 output fields, position 2 gives the cja brush, and equal counts
                // keep ciy.
                fieldsChanged = position > 0 && action.FirstInput.Dataset.Fields.Length != output.Fields.Length;
                lengthChanged = position > 0 && action.FirstInput.Dataset.Length != output.Length;
            }

            this.OutputFieldsRun.Text = output.Fields.Length.ToString(Resources.ayv(-1667696307));
            this.OutputFieldsRun.Foreground = fieldsChanged ? BrushProvider.cja() : BrushProvider.ciy();
            this.OutputLengthRun.Text = output.Length.ToString(Resources.ayv(-1667696307));
            this.OutputLengthRun.Foreground = lengthChanged ? BrushProvider.cja() : BrushProvider.ciy();
            WpfUtil.SetToolTip(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672483)), ContractsUtil.QuantityString(output.Fields.Length, LocalizeExtension.Localize(this, Resources.ayv(-1667723241))), ContractsUtil.QuantityString(output.Length, LocalizeExtension.Localize(this, Resources.ayv(-1667675643)))), new FrameworkElement[] { this.OutputIcon, this.OutputText });
        }

        private void RefreshSelectionInfo()
        {
            Morph.FSContracts.IDataset selection = this.DocumentWorkspace.rsh();

            // Selection length turns cja when it differs from a valid output length, and stays ciy
            // when there is no valid output.
            if (this.DocumentWorkspace.rsd() && selection != null)
            {
                this.LengthText.Text = selection.Length.ToString(Resources.ayv(-1667696307));

                // check if the selection has as many records as the output
                if (this.DocumentWorkspace.rno() != null && this.DocumentWorkspace.rno().IsOutputValid)
                {
                    int outputLength = this.DocumentWorkspace.rno().FirstOutput.Dataset.Length;
                    this.LengthText.Foreground = selection.Length != outputLength ? BrushProvider.cja() : BrushProvider.ciy();
                }
                else
                {
                    this.LengthText.Foreground = BrushProvider.ciy();
                }

                WpfUtil.SetToolTip(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672473)), ContractsUtil.QuantityString(selection.Length, LocalizeExtension.Localize(this, Resources.ayv(-1667675643)))), new FrameworkElement[] { this.LengthIcon, this.LengthText });
            }
        }

        private void RefreshRowInfo()
        {
            if (this.DocumentWorkspace.rnf() != null && this.DocumentWorkspace.rnf().DataGrid.acad() > -1)
            {
                // acad() is zero-based and the display is one-based. Example: acad() returns 0 and
                // "1" is shown.
                string row = (this.DocumentWorkspace.rnf().DataGrid.acad() + 1).ToString(Resources.ayv(-1667696307));
                this.RowText.Text = row;

                WpfUtil.SetToolTip(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672461)), row), new FrameworkElement[] { this.RowIcon, this.RowText });
            }
        }

        private void OnErrorLinkClick(object sender, RoutedEventArgs e)
        {
            // Error clicks open the issues view for errors and warning clicks for warnings,
            // through ShowIssues.
            this.ShowIssues(false);
        }

        private void OnErrorIconMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ShowIssues(false);
        }

        private void OnWarningIconMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ShowIssues(true);
        }

        private void OnWarningLinkClick(object sender, RoutedEventArgs e)
        {
            this.ShowIssues(true);
        }

        public async void ShowBusyIndicatorAfterDelay(int count)
        {
            // A call while the indicator is already showing keeps the current text and does
            // nothing else.
            if (this.BusyIndicator.IsVisible)
            {
                return;
            }

            // The flag is cleared before the wait, so only a HideBusyIndicator during the next 500
            // ms can keep the indicator hidden.
            this.busyIndicatorHidden = false;
            await Task.Delay(500);

            // The text is set even if the indicator ends up hidden. Example: a job done in 200 ms
            // sets the flag, and at 500 ms the text changes but nothing shows.
            if (count == 1)
            {
                this.BusyText.Text = LocalizeExtension.Localize(this, Resources.ayv(-1667674229));
            }
            else
            {
                this.BusyText.Text = string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667674214)), count);
            }

            // the indicator may have been hidden while waiting
            if (!this.busyIndicatorHidden)
            {
                WpfUtil.SetVisibility(true, new UIElement[] { this.BusyIndicator });
            }
        }

        public void HideBusyIndicator()
        {
            // The flag is set as well as the visibility, so a ShowBusyIndicatorAfterDelay still
            // waiting won't show it afterwards.
            this.busyIndicatorHidden = true;
            WpfUtil.SetVisibility(false, new UIElement[] { this.BusyIndicator });
        }

        private void InitRecentFiles()
        {
            // dyl receives the menu's item collection and dyn the click handler. Each entry raised
            // carries a MenuItem and a path.
            AppHost.hkc().dyl(this.MenuBar.sxk().Items);
            AppHost.hkc().dyn(new ObjectEventHandler<Tuple<MenuItem, string>>(this.OnRecentFileClick));
        }

        private void OnRecentFileClick(object sender, ObjectEventArgs<Tuple<MenuItem, string>> e)
        {
            // Editors must close and unsaved work be settled before the file is replaced. Either
            // refusal leaves the current project.
            bool? closed = this.GetProjectSession().mno(true);
            if (closed == false || !this.ConfirmSaveChanges())
            {
                return;
            }

            // mmx(null) runs and AutoRun of the workspace's rlb() is stopped before loading.
            // LoadProject gets false because the prompt already ran.
            this.GetProjectSession().mmx(null);
            if (this.DocumentWorkspace.rlb().AutoRun)
            {
                AutoRunService.gqu();
            }

            this.LoadProject(e.Object.Item2, false);
        }

        public void UndoAction()
        {
            // The same kgj check that enables the command is repeated, because this method is
            // public and can be called directly.
            if (!ClipboardService2.kgj())
            {
                return;
            }

            try
            {
                // The description of the step is logged before kgh performs it. Afterwards mnr and
                // RefreshDetails reflect the new state, and failures are reported rather than
                // thrown.
                Logger.ejp(ClipboardService2.kgm());
                ClipboardService2.kgh();
                this.GetProjectSession().mnr();
                this.RefreshDetails(false);
            }
            catch (Exception ex)
            {
                AppHost.hlx(ex, LocalizeExtension.Localize(this, Resources.ayv(-1667654567)));
            }
        }

        public void RedoAction()
        {
            if (!ClipboardService2.kgk())
            {
                return;
            }

            try
            {
                Logger.ejq(ClipboardService2.kgn());
                ClipboardService2.kgi();
                this.GetProjectSession().mnr();
                this.RefreshDetails(false);
            }
            catch (Exception ex)
            {
                AppHost.hlx(ex, LocalizeExtension.Localize(this, Resources.ayv(-1667654567)));
            }
        }

        public void DisableHitTest()
        {
            // DisableHitTest and EnableHitTest always set both values together; keys are blocked
            // through the flag, since hit testing covers only the mouse.
            this.IsHitTestVisible = false;
            this.hitTestDisabled = true;
        }

        public void EnableHitTest()
        {
            this.IsHitTestVisible = true;
            this.hitTestDisabled = false;
        }

        private void RestoreWindowPlacement()
        {
            WindowState state = AppHost.hjs().MainWindowState;
            // A saved minimized state opens as Normal. Bounds are applied only in Normal, so a
            // maximized window keeps its stored Normal bounds for later.
            if (state == WindowState.Minimized)
            {
                state = WindowState.Normal;
            }

            this.WindowState = state;
            if (this.WindowState == WindowState.Normal)
            {
                ConfigurationUtil.ReadWindowLocationAndSize(this, AppHost.hjs().MainWindowLocationAndSize, false);
            }

            this.DocumentWorkspace.rsx();
        }

        private void SaveWindowPlacement()
        {
            AppHost.hjs().MainWindowState = this.WindowState;

            // Bounds are written only in Normal, so closing while maximized or minimized keeps the
            // last Normal bounds. A minimized state is stored but restored as Normal.
            if (this.WindowState == WindowState.Normal)
            {
                ConfigurationUtil.SaveWindowLocationAndSize(this, AppHost.hjs().MainWindowLocationAndSize);
            }

            this.DocumentWorkspace.rsy();
        }

        private void OnLogoMouseDown(object sender, MouseButtonEventArgs e)
        {
            AppHost.hms();
        }

        private void OnLinkImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            AppHost.hnb();
        }

        private void OnHelpImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            AppHost.hna();
        }

        private void InitAboutInfo()
        {
            this.ProductNameText.Text = WpfUtil.GetApplicationProductName();
            this.CopyrightText.Text = WpfUtil.GetApplicationCopyright();
            this.VersionText.Text = string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672190)), WpfUtil.GetApplicationVersionString());
        }

        public void RefreshOnDispatcher()
        {
            // Dispatcher.Invoke runs aazt on the window's thread and blocks the caller until it
            // finishes, so callers on any thread can use it.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    this.WorkspacePanel.aazt();
                }));
        }

        private void InitCommandToolTips()
        {
            // The children are copied into a list before the loop. Buttons with a command known to
            // ToolTipRegistry get the shared tooltip, and others are checked by control name.
            foreach (Control control in new List<Control>(WpfUtil.FindLogicalChildren<ButtonBase>(this.MainTabs)))
            {
                RoutedCommand command = (RoutedCommand)((ButtonBase)control).Command;

                if (command != null && ToolTipRegistry.hiu(command.Name))
                {
                    // When the button sits inside a ToolTipHost, the host gets the tooltip and
                    // handler instead of the button.
                    ToolTipHost host = WpfUtil.FindParentByType<ToolTipHost>(control);
                    if (host == null)
                    {
                        control.ToolTip = this.commandToolTip;
                        control.ToolTipOpening += new ToolTipEventHandler(this.OnCommandToolTipOpening);
                    }
                    else
                    {
                        host.ToolTip = this.commandToolTip;
                        host.ToolTipOpening += new ToolTipEventHandler(this.OnCommandToolTipOpening);
                    }
                }
                else if (ToolTipRegistry.hiu(control.Name))
                {
                    control.ToolTip = this.commandToolTip;
                    control.ToolTipOpening += new ToolTipEventHandler(this.OnCommandToolTipOpening);
                }
            }
        }

        private void OnCommandToolTipOpening(object sender, ToolTipEventArgs e)
        {
            RoutedCommand command = null;

            // A host gives its command through dje_z85LDXVDN_ejd and a button through Command.
            // Either may be null, which leads to the lookup by control name.
            if (sender is ToolTipHost)
            {
                command = (RoutedCommand)((ToolTipHost)sender).dje_z85LDXVDN_ejd;
            }
            else
            {
                command = (RoutedCommand)((ButtonBase)sender).Command;
            }

            if (command != null)
            {
                string detail = string.Empty;
                // Undo and redo get a detail from ClipboardService2 (kgo and kgp). Other commands
                // pass an empty detail to hiw.
                if (command.Name == Resources.ayv(-1667654567))
                {
                    detail = ClipboardService2.kgo();
                }
                else if (command.Name == Resources.ayv(-1667654548))
                {
                    detail = ClipboardService2.kgp();
                }

                this.commandToolTip.Content = ToolTipRegistry.hiw(command.Name, detail);
                return;
            }

            // This is reached for controls registered by Name only, and uses the sender's control
            // name.
            this.commandToolTip.Content = ToolTipRegistry.hiw(((Control)sender).Name, string.Empty);
        }

        public bool GetIsTabsMaximized()
        {
            return this.tabsMaximized;
        }

        private void SetIsTabsMaximized(bool value)
        {
            this.tabsMaximized = value;
        }

        public void MaximizeTabs()
        {
            // Repeat calls do nothing. MaximizeEditor uses the same row heights, while this flag
            // is separate from editorMaximized.
            if (this.GetIsTabsMaximized())
            {
                return;
            }

            this.SetIsTabsMaximized(true);

            // the tabs take the whole window
            this.EditorRow.Height = new GridLength(1, GridUnitType.Star);
            this.ContentRow.Height = new GridLength(0);
            this.StatusRow.Height = new GridLength(0);

            // Selecting HomeTab here can re-enter OnTabChanging, which also calls MaximizeTabs;
            // the early return above keeps that second call harmless.
            this.MainTabs.SelectedItem = this.HomeTab;
        }

        public void RestoreTabs(bool selectModelTab)
        {
            if (!this.GetIsTabsMaximized())
            {
                return;
            }

            this.SetIsTabsMaximized(false);

            // restore the default row heights
            this.EditorRow.Height = new GridLength(100);
            this.ContentRow.Height = new GridLength(1, GridUnitType.Star);
            this.StatusRow.Height = GridLength.Auto;

            // OnTabChanging passes false so the tab the user chose stays selected. Most other
            // callers pass true and land on ModelTab.
            if (selectModelTab)
            {
                this.MainTabs.SelectedItem = this.ModelTab;
                this.ModelTab.Focus();
            }
        }

        private void ShowSplashIfNeeded()
        {
            // only display the splash screen until it has been completed once
            if (!AppHost.hjs().FirstScreenCompleted)
            {
                // The splash hides the tabs, workspace and status bar until FirstScreenCompleted
                // is set in AppHost.hjs().
                WpfUtil.SetVisibility(false, new UIElement[] { this.MainTabs, this.DocumentWorkspace, this.StatusBar });
                WpfUtil.SetVisibility(true, new UIElement[] { this.SplashScreen });
            }
        }

        private void OnSplashCompleted(object sender, EventArgs e)
        {
            // hide the splash screen and show the main UI
            WpfUtil.SetVisibility(false, new UIElement[] { this.SplashScreen });
            WpfUtil.SetVisibility(true, new UIElement[] { this.MainTabs, this.DocumentWorkspace, this.StatusBar });

            // After the splash the Home tab is shown maximized. WorkspacePanel.abaa runs only when
            // SplashScreen.reo() is true.
            this.MaximizeTabs();

            if (this.SplashScreen.reo())
            {
                this.WorkspacePanel.abaa();
            }
        }

        public void OnNewsChanged(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs on the window's thread, so the handler can be raised from any
            // thread; it blocks until aazy has run.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    this.WorkspacePanel.aazy(AppHost.hkq());
                }));
        }

        private void OnServerLinkChanged(object sender, EventArgs e)
        {
            this.RefreshSpaceInfo();
        }

        private void OnServerLinkSelected(object sender, EventArgs e)
        {
            this.RefreshSpaceInfo();
        }

        private void OnSpaceChanged(object sender, EventArgs e)
        {
            this.RefreshSpaceInfo();
        }

        private void OnLicenseChanged(object sender, LicenseState e)
        {
            // Only the workspace panel is refreshed on a license change. Title and toolbar wait
            // for their next update.
            this.RefreshOnDispatcher();
        }

        private void OpenRecentFromFinder()
        {
            string filePath = RecentFileFinder.zfr();
            if (!string.IsNullOrEmpty(filePath))
            {
                // The path comes from RecentFileFinder.zfr, and nothing is loaded when it is
                // empty. confirmSave true prompts for unsaved work.
                this.LoadProject(filePath, true);
            }
        }

        private void GenerateDocumentationCore()
        {
            // ask the user to save first, if the project is new or has been changed
            if (string.IsNullOrEmpty(this.GetCurrentProject().FilePath) || this.GetCurrentProject().IsChanged)
            {
                if (!Dialogs.hpo(LocalizeExtension.Localize(this, Resources.ayv(-1667672117)), this))
                {
                    return;
                }

                if (!this.SaveProject(false))
                {
                    return;
                }
            }

            // DocumentationChecker.aeow can stop generation after the save prompt, without any
            // message here.
            if (!DocumentationChecker.aeow(this.GetCurrentProject(), this))
            {
                return;
            }

            Logger.ejr();

            try
            {
                // Process.Start launches whatever DocumentationBuilder.duy returns for this
                // project and SpaceService.biz().
                Process.Start(DocumentationBuilder.duy(this.GetCurrentProject(), SpaceService.biz()));
            }
            catch (DocumentationException ex)
            {
                // DocumentationException messages are shown as they are and not logged. Other
                // exceptions are logged and wrapped in the general message.
                Dialogs.hpn(ex.Message, this);
            }
            catch (Exception ex)
            {
                // log exceptions
                Logger.ekx(ex, null);

                Dialogs.hpn(string.Format(LocalizeExtension.Localize(this, Resources.ayv(-1667672284)), ex.Message), this);
            }
        }

        private void ExportReport()
        {
            // ExportModel has already made sure the project is saved and unchanged before this
            // runs.
            ReportExporter.aaaq(this.GetCurrentProject());
        }

        private void ImportDatasetCore()
        {
            this.RestoreTabs(true);

            // As in LoadDataset, editors must close before the wizard opens. Only an explicit
            // false aborts.
            bool? closed = this.GetProjectSession().mno(true);
            if (closed == false)
            {
                return;
            }

            ImportKind kind;
            string filePath;
            Morph.FSContracts.Dataset dataset;
            string tableName;
            DataConnectorDefinition connector;
            bool useConnector;

            // The wizard reports through its out values. A false return means nothing was chosen
            // and nothing changes.
            if (ImportWizard.lxb(this.GetSelectedModule(), out kind, out filePath, out dataset, out tableName, out connector, out useConnector))
            {
                if (kind == ImportKind.Dataset)
                {
                    // A dataset with no table name goes to rog, otherwise to roh with the name.
                    // Neither path creates an action.
                    if (string.IsNullOrEmpty(tableName))
                    {
                        this.DocumentWorkspace.rog(dataset);
                        return;
                    }

                    this.DocumentWorkspace.roh(tableName, dataset);
                    return;
                }

                // File imports build the action from the path alone, and other kinds pass
                // useConnector and the connector with it.
                ImportDatasetAction action = kind == ImportKind.File ? new ImportDatasetAction(filePath) : new ImportDatasetAction(useConnector, connector, filePath);
                ((ActionBase)action).IsEdited = true;
                // The action is marked edited and added with no location and the file name as
                // caption. The fourth argument here is true, where OpenFileAsync passes false.
                this.DocumentWorkspace.rob(action, default(Point?), Path.GetFileName(filePath), true, false);
            }
        }
    }
}
