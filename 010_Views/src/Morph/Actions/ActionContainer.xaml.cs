/*
 * Hosts one action editor in a side-bar panel, showing its title, image, short help, note and
 * errors around a height-limited scroll area. Toolbar buttons and the settings-menu items are
 * registered by name with a ShortcutManager on each load. The manager then calls back into four
 * handlers: three return a per-name yes/no answer and one runs the command. Assigning
 * ContentControl runs a fixed setup sequence and subscribes to the editor's property changes. Each
 * change recollects the pending edits into _enableApplyRevert, which drives the Apply and Revert
 * answers. Apply, Revert, Refresh and AllowSelectionChange all work on the same editor and its
 * Action and then clear or recompute that flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.Errors;
using Morph.Wpf.Common.Utils;
using Morph.Server.Sdk.Model;
using Morph.Workflow.WorkArea;
using Morph.Workflow.Workspace;
using Views;
using ContentControl = System.Windows.Controls.ContentControl;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for ActionContainer.xaml
    /// </summary>
    internal partial class ActionContainer : WorkAreaPanelBase
    {
        #region Private fields

        /// <summary>
        /// The hosted editor, null until ContentControl is assigned; Action is read through it.
        /// UpdateEnableButton, UpdateExtenderButton, Revert, Refresh and AllowSelectionChange
        /// return without doing anything while it is null.
        /// </summary>
        private ActionEditorBase _contentControl;

        /// <summary>
        /// Loaded from the "cmnuSettings" resource in InitializeMenu; each menu-item field below is
        /// found inside it by a name equal to one of the command-name constants.
        /// </summary>
        private ContextMenu _cmnuSettings;
        private MenuItem _mnuAnnotate;
        private MenuItem _mnuAutoStatus;
        private MenuItem _mnuWarningModeShow;
        private MenuItem _mnuWarningModeSuppress;
        private MenuItem _mnuWarningModeFail;
        private MenuItem _mnuHelp;
        private MenuItem _mnuDisable;
        private MenuItem _mnuEnable;
        private MenuItem _mnuDisableTemporarily;
        private MenuItem _mnuEnableTemporarily;

        /// <summary>
        /// Set from the editor by ShowActionInfo and passed to Global.OpenActionHelp by both the
        /// Help command and the "more..." link; when empty, the link text is blanked.
        /// </summary>
        private string _helpTopic = string.Empty;
        /// <summary>
        /// True while the editor reports at least one pending property change;
        /// HandlePropertyChanged recomputes it, and Apply, Revert and AllowSelectionChange reset it
        /// to false. It is the answer given for Apply and Revert in the command handlers.
        /// </summary>
        private bool _enableApplyRevert;

        #endregion

        #region Constants

        /// <summary>
        /// Each constant is both the key the ShortcutManager uses for a command and, for menu
        /// commands, the logical name looked up in the settings menu, so a menu item must carry
        /// exactly this name to be found.
        /// </summary>
        public const string BackCommandName = "Back";
        public const string ExtenderCommandName = "Extender";
        public const string MenuCommandName = "Menu";
        public const string AnnotateCommandName = "Annotate";
        public const string AutoStatusCommandName = "AutoStatus";
        public const string DisableCommandName = "Disable";
        public const string EnableCommandName = "Enable";
        public const string DisableTemporarilyCommandName = "DisableTemporarily";
        public const string EnableTemporarilyCommandName = "EnableTemporarily";
        public const string WarningModeShowCommandName = "WarningModeShow";
        public const string WarningModeSuppressCommandName = "WarningModeSuppress";
        public const string WarningModeFailCommandName = "WarningModeFail";
        public const string HelpCommandName = "Help";
        public const string RemoveCommandName = "Remove";
        public const string RevertCommandName = "Revert";
        public const string ApplyCommandName = "Apply";

        #endregion

        #region Constructors

        public ActionContainer()
        {
            // InitializeComponent must run first so the XAML resource "cmnuSettings" exists when
            // InitializeMenu calls FindResource.
            InitializeComponent();
            // The menu fields are filled here, before Loaded, because InitializeCommands registers
            // them and would otherwise receive nulls.
            InitializeMenu();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Reset on Unloaded and fully re-registered on every Loaded, so its registrations only
        /// live while the panel is in the tree.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager();

        #endregion

        #region Private event handlers

        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the scroll area's height within the panel's current height.
            Resize();
        }

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            // The same handler is attached to both sidebar events, so showing, hiding or resizing
            // the extender all refresh the extender button text and image.
            GetSideBar().ExtenderShownOrHidden += sidebarContainer_ExtenderShownOrHidden;
            GetSideBar().ExtenderWidthChanged +=
                sidebarContainer_ExtenderShownOrHidden;
            // Commands are registered on every load because Unloaded resets the manager.
            InitializeCommands();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            // Mirrors the subscriptions made in control_Loaded, so repeated load and unload cycles
            // do not add duplicate handlers.
            GetSideBar().ExtenderShownOrHidden -=
                sidebarContainer_ExtenderShownOrHidden;
            GetSideBar().ExtenderWidthChanged -=
                sidebarContainer_ExtenderShownOrHidden;
            CommandManager?.Reset();
        }

        #endregion

        #region Commands

        private void InitializeCommands()
        {
            // Clears earlier registrations so a second Loaded does not register each name twice.
            CommandManager.Reset();
            CommandManager.Register(BackCommandName, btnBack, null);
            CommandManager.Register(ExtenderCommandName, btnExtender, null);
            CommandManager.Register(MenuCommandName, btnMenu, null);
            CommandManager.Register(AnnotateCommandName, _mnuAnnotate, null);
            CommandManager.Register(DisableCommandName, _mnuDisable, null);
            // Enable uses the array overload so the menu item and the toolbar button share one
            // command name.
            CommandManager.Register(EnableCommandName, new UIElement[] { _mnuEnable, btnEnable });
            CommandManager.Register(DisableTemporarilyCommandName, _mnuDisableTemporarily, null);
            CommandManager.Register(EnableTemporarilyCommandName, _mnuEnableTemporarily, null);
            CommandManager.Register(WarningModeShowCommandName, _mnuWarningModeShow, null);
            CommandManager.Register(WarningModeSuppressCommandName, _mnuWarningModeSuppress, null);
            CommandManager.Register(WarningModeFailCommandName, _mnuWarningModeFail, null);
            CommandManager.Register(AutoStatusCommandName, _mnuAutoStatus, null);
            // Help is bound to F1 and Apply to Ctrl+Enter; all other commands have no key gesture.
            CommandManager.Register(HelpCommandName, _mnuHelp, new KeyGesture(Key.F1));
            CommandManager.Register(RemoveCommandName, btnRemove, null);
            CommandManager.Register(RevertCommandName, btnRevert, null);
            CommandManager.Register(ApplyCommandName, btnApply, new KeyGesture(Key.Enter, ModifierKeys.Control));
            CommandManager.SetHostElement(this);
            // The four handlers are attached before UpdateCommands so the first RequestAll already
            // gets answers for every name.
            CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
            CommandManager.AddDependencyRequestedHandler(commandManager_CommandIsVisible);
            CommandManager.AddLayoutRequestedHandler(commandManager_CommandIsToggled);
            CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);
            UpdateCommands();
        }

        public void UpdateCommands()
        {
            // RequestAll has the manager ask the attached handlers about each registered name; the
            // enable button's image and tooltip are not covered by that, so UpdateEnableButton
            // follows.
            CommandManager.RequestAll();
            UpdateEnableButton();
        }

        /// <summary>
        /// Answers per command name through SetIsHandled. The four enable and disable names ask
        /// WorkAreaControl about a one-item list holding Action; Remove answers whether an action
        /// exists; Apply and Revert follow _enableApplyRevert; every other name answers true. With
        /// no pending edits, Apply and Revert both get false.
        /// </summary>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            switch (e.GetMessage())
            {
                case EnableCommandName:
                    e.SetIsHandled(WorkAreaControl.CanEnableActions(new List<ActionBase> { Action }));
                    break;
                case DisableCommandName:
                    e.SetIsHandled(WorkAreaControl.CanDisableActions(new List<ActionBase> { Action }));
                    break;
                case DisableTemporarilyCommandName:
                    e.SetIsHandled(WorkAreaControl.CanDisableActionsTemporarily(new List<ActionBase> { Action }));
                    break;
                case EnableTemporarilyCommandName:
                    e.SetIsHandled(WorkAreaControl.CanEnableActionsTemporarily(new List<ActionBase> { Action }));
                    break;
                case RemoveCommandName:
                    e.SetIsHandled(Action != null);
                    break;
                case RevertCommandName:
                    e.SetIsHandled(_enableApplyRevert);
                    break;
                case ApplyCommandName:
                    e.SetIsHandled(_enableApplyRevert);
                    break;
                default:
                    e.SetIsHandled(true);
                    break;
            }
        }

        /// <summary>
        /// Answers per name through SetProceed, with the same four WorkAreaControl checks. Extender
        /// answers whether the editor has an extender, and false when there is no editor. Revert
        /// follows _enableApplyRevert, while Apply is not listed and so answers true even with no
        /// pending edits.
        /// </summary>
        private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
        {
            switch (e.GetMessage())
            {
                case DisableCommandName:
                    e.SetProceed(WorkAreaControl.CanDisableActions(new List<ActionBase> { Action }));
                    break;
                case EnableCommandName:
                    e.SetProceed(WorkAreaControl.CanEnableActions(new List<ActionBase> { Action }));
                    break;
                case DisableTemporarilyCommandName:
                    e.SetProceed(WorkAreaControl.CanDisableActionsTemporarily(new List<ActionBase> { Action }));
                    break;
                case EnableTemporarilyCommandName:
                    e.SetProceed(WorkAreaControl.CanEnableActionsTemporarily(new List<ActionBase> { Action }));
                    break;
                case ExtenderCommandName:
                    e.SetProceed(_contentControl?.HasExtender ?? false);
                    break;
                case RevertCommandName:
                    e.SetProceed(_enableApplyRevert);
                    break;
                default:
                    e.SetProceed(true);
                    break;
            }
        }

        /// <summary>
        /// Only the three warning-mode names and AutoStatus get an answer; other names are left
        /// untouched because there is no default case. The warning-mode answers are true only for
        /// the mode equal to the action's WarningMode, so at most one is true. With no action, the
        /// null-conditional compares null and all three are false.
        /// </summary>
        private void commandManager_CommandIsToggled(object sender, MessageEventArgs e)
        {
            switch (e.GetMessage())
            {
                case WarningModeShowCommandName:
                    e.SetHandled(Action?.WarningMode == WarningMode.Show);
                    break;
                case WarningModeSuppressCommandName:
                    e.SetHandled(Action?.WarningMode == WarningMode.Suppress);
                    break;
                case WarningModeFailCommandName:
                    e.SetHandled(Action?.WarningMode == WarningMode.Fail);
                    break;
                case AutoStatusCommandName:
                    e.SetHandled(Action?.AutoStatus ?? false);
                    break;
            }
        }

        /// <summary>
        /// Dispatches an executed command by name. The temporary disable maps to
        /// ActionEnabledState.SkippedToEnd and the temporary enable to SkippedFromBeginning. Apply
        /// from here passes true for showTableActionsControl, unlike the parameterless override,
        /// and runs according to the module's AutoRun.
        /// </summary>
        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            switch (e.GetName())
            {
                case BackCommandName:
                    GoBack();
                    break;
                case ExtenderCommandName:
                    ToggleExtender();
                    break;
                case MenuCommandName:
                    OpenMenu();
                    break;
                case AnnotateCommandName:
                    AnnotateAction();
                    break;
                case DisableCommandName:
                    DisableEnableAction(ActionEnabledState.Disabled);
                    break;
                case EnableCommandName:
                    DisableEnableAction(ActionEnabledState.Enabled);
                    break;
                case DisableTemporarilyCommandName:
                    DisableEnableAction(ActionEnabledState.SkippedToEnd);
                    break;
                case EnableTemporarilyCommandName:
                    DisableEnableAction(ActionEnabledState.SkippedFromBeginning);
                    break;
                case WarningModeShowCommandName:
                    SetWarningMode(WarningMode.Show);
                    break;
                case WarningModeSuppressCommandName:
                    SetWarningMode(WarningMode.Suppress);
                    break;
                case WarningModeFailCommandName:
                    SetWarningMode(WarningMode.Fail);
                    break;
                case AutoStatusCommandName:
                    ToggleAutoStatus();
                    break;
                case HelpCommandName:
                    ShowHelp();
                    break;
                case RemoveCommandName:
                    Remove();
                    break;
                case RevertCommandName:
                    Revert();
                    break;
                case ApplyCommandName:
                    Apply(true, GetModule().AutoRun);
                    break;
            }
        }

        private void InitializeMenu()
        {
            // FindResource throws if the key is missing. Each cast below throws if the named node
            // is not a MenuItem, and a field stays null if no node carries that name.
            _cmnuSettings = (ContextMenu)FindResource("cmnuSettings");
            _mnuAnnotate = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, AnnotateCommandName);
            _mnuAutoStatus = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, AutoStatusCommandName);
            _mnuDisable = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, DisableCommandName);
            _mnuEnable = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, EnableCommandName);
            _mnuDisableTemporarily =
                (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, DisableTemporarilyCommandName);
            _mnuEnableTemporarily =
                (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, EnableTemporarilyCommandName);
            _mnuWarningModeShow =
                (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, WarningModeShowCommandName);
            _mnuWarningModeSuppress =
                (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, WarningModeSuppressCommandName);
            _mnuWarningModeFail =
                (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, WarningModeFailCommandName);
            _mnuHelp = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, HelpCommandName);
        }

        private void cmnuSettings_Opened(object sender, RoutedEventArgs e)
        {
            // Recomputes every command answer when the menu opens, so its items reflect the action
            // as it is at that moment.
            UpdateCommands();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets the scroll viewer's height to the content's desired height plus 2, capped by the
        /// room left after the title grid, back button and command grid. For example, with
        /// ActualHeight 600 and those parts at 100, 30 and 40, the room is 430: content desiring
        /// 300 gets 302, and content desiring 500 gets 430. Any exception is logged and not
        /// rethrown.
        /// </summary>
        public void Resize()
        {
            try
            {
                // At zero height the panel has not been laid out yet, so the current height is
                // kept.
                if (ActualHeight > 0)
                {
                    if (scrollViewer.Content is not FrameworkElement element)
                    {
                        return;
                    }

                    // Forces a layout pass so DesiredSize reflects the current content before it
                    // is measured.
                    element.UpdateLayout();
                    var scrollViewerHeight = ActualHeight - grid.ActualHeightWithMargins()
                        - btnBack.ActualHeightWithMargins() - gridCommands.ActualHeightWithMargins();

                    var desiredHeight = element.DesiredSize.Height + 2;

                    // Clamps the room to zero when the fixed parts are taller than the panel, so a
                    // negative height is never assigned.
                    if (scrollViewerHeight < 0)
                    {
                        scrollViewerHeight = 0;
                    }

                    if (desiredHeight > scrollViewerHeight)
                    {
                        desiredHeight = scrollViewerHeight;
                    }

                    scrollViewer.Height = desiredHeight;
                }
            }
            catch (Exception ex)
            {
                Loggers.Ui.Error(ex, "");
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The setter runs the whole SetContentControl sequence, which uses the editor directly, so
        /// it expects a non-null editor.
        /// </summary>
        public ActionEditorBase ContentControl
        {
            get { return _contentControl; }
            set
            {
                _contentControl = value;
                SetContentControl();
            }
        }

        /// <summary>
        /// Sets up the editor in a fixed order. Container is set and the editor placed in the
        /// scroll viewer before BeforeShowProperties. The path controls are wired by
        /// AutoInitializeProperties before RefreshProperties loads values. HandlePropertyChanged
        /// computes the initial pending-change flag before the change handler is attached at the
        /// end. Every assignment attaches a further handler to the new editor.
        /// </summary>
        private void SetContentControl()
        {
            ShowErrors();
            _contentControl.Margin = new Thickness(10, 0, 10, 0);
            _contentControl.Container = this;
            scrollViewer.Content = _contentControl;
            _contentControl.BeforeShowProperties();
            ShowActionInfo();
            ShowNote();
            AutoInitializeProperties(_contentControl.Content);
            _contentControl.RefreshProperties();
            _contentControl.AfterShowProperties();
            _contentControl.SetInitialFocus();

            if (_contentControl.HasExtender)
            {
                // The extender button's width and text come from the editor and are only set when
                // the editor has an extender.
                btnExtender.Width = _contentControl.ExtenderButtonWidth;
                UpdateExtenderButton();
            }

            UpdateCommands();
            HandlePropertyChanged();
            Resize();
            _contentControl.AddPropertyChangedHandler((_, _) => HandlePropertyChanged());
        }

        public void ShowActionInfo()
        {
            tbTitle.Text = _contentControl.Title;
            imgAction.Source = _contentControl.Image;
            miniHelp.Text = _contentControl.MiniHelp;
            _helpTopic = _contentControl.HelpTopic;
            // The "more..." link text appears only when the editor supplies a help topic.
            runMoreInfo.Text = !string.IsNullOrEmpty(_helpTopic) ? "more..." : string.Empty;
        }

        public void ShowNote()
        {
            // Reads Action directly, so an editor must be set; the note control is hidden when the
            // note is null or empty.
            ctlNote.Note = Action.Note;
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(Action.Note), ctlNote);
        }

        private void ShowErrors()
        {
            // The error control gets the project and temp path before any report, and the report
            // is only produced when the action's state is Error.
            ctlErrors.SetProject(Global.Project);
            ctlErrors.SetContextText(Global.TempPath);
            var showErrors = _contentControl.Action.State == ActionState.Error;
            WpfUtil.SetVisibility(showErrors, ctlErrors);
            if (showErrors)
            {
                ctlErrors.ReportActionErrors(_contentControl.Action);
            }
        }

        public override bool Apply()
        {
            // This path keeps the active action selected, because showTableActionsControl is
            // false; run or status follows the module's AutoRun.
            return Apply(false, GetModule().AutoRun);
        }

        /// <summary>
        /// Collects the editor's pending changes against the action; when there are none, the
        /// property write, undo entry, validation and invalidation are skipped, but the work area
        /// is still refreshed and a run or status update still happens. Returns false when the editor's
        /// Validate refuses its values or its own Apply throws, and in that case nothing after it
        /// runs, so Apply and Revert stay enabled.
        /// </summary>
        public bool Apply(bool showTableActionsControl, bool runAsync)
        {
            var changes = new NamedItemCollection();
            // The collection is tied to the action and filled by the editor with its pending
            // property changes.
            changes.SetSource(_contentControl.Action);

            _contentControl.CollectPropertyChanges(changes);

            if (changes.HasItems())
            {
                if (!_contentControl.Validate())
                {
                    return false;
                }

                Loggers.Ui.Debug("Applied {title}: {displayName} / {module} / {properties}",
                    _contentControl.Action.DisplayNameAndLocation, _contentControl.Action.Module.DisplayName,
                    changes.SelectNames().JoinStringList(", "));
                try
                {
                    _contentControl.Apply();
                }
                catch (Exception ex)
                {
                    Global.HandleException(ex, LocalizeText("applying the action"), null);
                    return false;
                }

                // Set the state to edited if it was not changed
                if (Action.ModificationState == ModificationState.None)
                {
                    // The state transition is added to the same change set that is pushed onto the
                    // undo stack below, so it belongs to that single entry.
                    changes.AddItem("ModificationState", ModificationState.None, ModificationState.Edited);
                    Action.ModificationState = ModificationState.Edited;
                }

                // Pushed only after the editor's Apply succeeded, so a failed apply leaves no undo
                // entry.
                UndoRedoManager.Push(new NavigationCommand(changes, null));
                _contentControl.Action.IsEdited = true;
                _contentControl.Action.ValidateProperties();
                // Other actions that depend on this one are invalidated, and the module is flagged
                // so its callers are recalculated.
                ModelServices.InvalidateDependentActions(GetModule(), _contentControl.Action);
                GetModule().CallersRequireRecalculation = true;
                GetWorkArea().AppControl.ToolWindowManager.UpdateEnabledStates();
            }

            // These steps run even with no pending changes: hide the extender, refresh the work
            // area's table controls, connectors and overlays, then either start a run or show the
            // status.
            GetSideBar().SetExtenderShown(false);
            GetWorkArea().RefreshTableControls();
            GetWorkArea().CreateConnectors();
            GetWorkArea().UpdateActionOverlays();
            if (runAsync)
            {
                RunController.RunOnMainWindowThread();
            }
            else
            {
                GetWorkArea().AppControl.ShowStatus(true);
            }

            if (showTableActionsControl)
            {
                // Only the Apply command path clears the active-action selection.
                GetWorkArea().IsActiveActionSelected = false;
            }

            // Clearing the flag before UpdateCommands turns the Apply and Revert answers off.
            _enableApplyRevert = false;
            UpdateCommands();
            return true;
        }

        /// <summary>
        /// Does nothing without an editor. IsEdited is set to true after the editor reverts, and
        /// showProperties false skips reloading the displayed values.
        /// </summary>
        public override void Revert(bool showProperties = true)
        {
            if (_contentControl != null)
            {
                _contentControl.Revert();
                _contentControl.Action.IsEdited = true;
                if (showProperties)
                {
                    _contentControl.RefreshProperties();
                }

                _contentControl.SetInitialFocus();
                _enableApplyRevert = false;
                UpdateCommands();
                Resize();
            }
        }

        public void Remove()
        {
            // Removes whatever the work area has selected, not specifically this panel's Action.
            GetWorkArea().RemoveSelectedActions();
        }

        public override void Refresh()
        {
            Refresh(false);
        }

        /// <summary>
        /// Note and errors are always refreshed. When checkPropertyChanges is true and the Apply
        /// button is enabled, it returns before the editor reloads its properties, leaving the
        /// unapplied values in place.
        /// </summary>
        public void Refresh(bool checkPropertyChanges)
        {
            if (_contentControl != null)
            {
                ShowNote();
                ShowErrors();

                if (checkPropertyChanges)
                {
                    if (btnApply.IsEnabled)
                    {
                        return;
                    }
                }

                AutoInitializeProperties(_contentControl.Content);
                // Container is set again before RefreshProperties, as in SetContentControl.
                _contentControl.Container = this;
                _contentControl.RefreshProperties();
                UpdateCommands();
                HandlePropertyChanged();
                Resize();
            }
        }

        public override void Dispose()
        {
            // Disposes the hosted editor, so one must be set.
            _contentControl.Dispose();
        }

        public void SetFocusOnApply()
        {
            btnApply.Focus();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Null whenever no editor is hosted.
        /// </summary>
        public ActionBase Action => ContentControl?.Action;

        #endregion

        #region Private event handlers

        /// <summary>
        /// Shared by the show/hide and width-changed events.
        /// </summary>
        private void sidebarContainer_ExtenderShownOrHidden(object sender, EventArgs e)
        {
            UpdateExtenderButton();
        }

        private void ToggleExtender()
        {
            // Flips the extender, then reads the new state back from the sidebar for the text and
            // the editor notification.
            GetSideBar().SetExtenderShown(!GetSideBar().IsExtenderShown());

            if (ContentControl != null)
            {
                if (GetSideBar().IsExtenderShown())
                {
                    btnExtender.Text = ContentControl.HideExtenderText;
                }
                else
                {
                    btnExtender.Text = ContentControl.ShowExtenderText;
                    // When the extender closes, the sidebar no longer keeps this panel as its
                    // current action container.
                    GetSideBar().SetCurrentActionContainer(null);
                }

                ContentControl.ShowExtender(GetSideBar().IsExtenderShown());
            }
        }

        /// <summary>
        /// Pushes an undo entry with the old and new note before assigning the new one, and marks
        /// an unmodified action as Edited. The note indicator is updated on the action's tile only
        /// when both the table control and the tile are found.
        /// </summary>
        private void ctlNote_NoteChanged(object sender, ValueChangingEventArgs e)
        {
            UndoRedoManager.Push(new ObjectDescriptionItem(Action, Action.Note, ctlNote.Note));
            Action.Note = ctlNote.Note;
            if (Action.ModificationState == ModificationState.None)
            {
                Action.ModificationState = ModificationState.Edited;
            }

            Resize();
            GetWorkArea().AppControl.ToolWindowManager.UpdateEnabledStates();
            WorkspaceTableControl tableControl = GetWorkArea().FindTableControlByTable(Action.Table);
            if (tableControl != null)
            {
                SelectableImageTile actionButton = tableControl.FindActionButton(Action);
                if (actionButton != null)
                {
                    WindowHelper.UpdateNoteIndicator(actionButton);
                }
            }
        }
        
        /// <summary>
        /// Requests from the error control are forwarded: action navigation to the work area,
        /// module selection to the module bar, opening another project to Global, and the details
        /// dialog owned by this panel's window.
        /// </summary>
        private void ctlErrors_NavigateToActionRequest(object sender, ObjectEventArgs<ActionBase> e)
        {
            GetWorkArea().NavigateToAction(e.Object);
        }

        private void ctlErrors_NavigateToModuleRequest(object sender, ObjectEventArgs<Module> e)
        {
            GetWorkArea().ModuleBar.SelectModule(e.Object);
        }

        private void ctlErrors_OpenProjectInNewInstanceRequest(object sender, ObjectEventArgs<Tuple<string, string>> e)
        {
            Global.OpenProjectInNewInstance(e.Object.Item1, e.Object.Item2);
        }

        private void ctlErrors_ShowErrorsDialogRequest(object sender, ObjectEventArgs<Tuple<Error, Project>> e)
        {
            ErrorsDialog.ShowErrorsDialog(e.Object.Item1, e.Object.Item2, Global.TempPath,
                showNavigate: false, owner: Window.GetWindow(this));
        }

        private void lnkMoreInfo_Click(object sender, RoutedEventArgs e)
        {
            // Same help as the Help command, using _helpTopic.
            ShowHelp();
        }

        #endregion

        #region Private methods

        private void GoBack()
        {
            // Only an explicit false from HideExtenderIfAny stops going back; true or null
            // deselects the active action, clears the sidebar's current container and shows the
            // tool selector.
            if (GetSideBar().HideExtenderIfAny(false) != false)
            {
                GetWorkArea().IsActiveActionSelected = false;
                GetSideBar().SetCurrentActionContainer(null);
                GetSideBar().ShowToolSelector(true, true, false);
            }
        }

        /// <summary>
        /// Disabled shows UiStrings.ActionEnabledText with the disabled overlay, and SkippedToEnd
        /// shows the skipped text and overlay. Every other state, including SkippedFromBeginning,
        /// clears the tooltip and image.
        /// </summary>
        private void UpdateEnableButton()
        {
            if (_contentControl == null)
            {
                return;
            }

            switch (Action.EnabledState)
            {
                case ActionEnabledState.Disabled:
                    btnEnable.ToolTip = UiStrings.ActionEnabledText;
                    btnEnable.Image = Global.OverlayDisabledImageSource;
                    break;
                case ActionEnabledState.SkippedToEnd:
                    btnEnable.ToolTip = UiStrings.ActionSkippedText;
                    btnEnable.Image = Global.OverlaySkippedImageSource;
                    break;
                default:
                    btnEnable.ToolTip = null;
                    btnEnable.Image = null;
                    break;
            }
        }

        /// <summary>
        /// Editors without an extender leave the button unchanged. Otherwise the text and chevron
        /// follow the sidebar: left and the hide text while shown, right and the show text while
        /// hidden.
        /// </summary>
        private void UpdateExtenderButton()
        {
            if (_contentControl == null)
            {
                return;
            }

            if (_contentControl.HasExtender)
            {
                btnExtender.Text = GetSideBar().IsExtenderShown()
                    ? _contentControl.HideExtenderText
                    : _contentControl.ShowExtenderText;
                btnExtender.Image = GetSideBar().IsExtenderShown()
                    ? ResourceLoader.GetImage("16/common/Chevron-left")
                    : ResourceLoader.GetImage("16/common/Chevron-right");
            }
        }

        /// <summary>
        /// Rebuilds the change set from scratch on every editor change, so the flag is true exactly
        /// while the editor reports at least one difference.
        /// </summary>
        private void HandlePropertyChanged()
        {
            var changes = new NamedItemCollection();
            changes.SetSource(_contentControl.Action);
            _contentControl.CollectPropertyChanges(changes);
            _enableApplyRevert = changes.HasItems();
            UpdateCommands();
        }

        /// <summary>
        /// Applies pending edits automatically before the selection moves away, so leaving a step
        /// never discards changes. Returns false when applying fails, so the selection stays;
        /// otherwise returns null, meaning the caller is neither allowed nor refused explicitly;
        /// with no editor it returns null at once.
        /// </summary>
        public override bool? AllowSelectionChange(bool showProperties)
        {
            if (_contentControl == null)
            {
                return null;
            }

            var changes = new NamedItemCollection();
            changes.SetSource(_contentControl.Action);

            _contentControl.CollectPropertyChanges(changes);
            if (changes.HasItems())
            {
                // BeforeApply is called only on this automatic path, not when the Apply command
                // runs.
                _contentControl.BeforeApply();
                // Uses the parameterless override, so the active action stays selected and a run
                // or status follows the module's AutoRun.
                if (!Apply())
                {
                    return false;
                }
                if (showProperties)
                {
                    _contentControl.RefreshProperties();
                }

                _enableApplyRevert = false;
                UpdateCommands();
            }

            return null;
        }

        private void OpenMenu()
        {
            // Anchors the settings menu to the menu button before opening it.
            _cmnuSettings.PlacementTarget = btnMenu;
            _cmnuSettings.IsOpen = true;
        }

        private void AnnotateAction()
        {
            // Visibility and height are only recomputed when EditNote returns true.
            if (ctlNote.EditNote())
            {
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(Action.Note), ctlNote);
                Resize();
            }
        }

        private void DisableEnableAction(ActionEnabledState enabledState)
        {
            // Only an explicit false from HideExtenderIfAny cancels; true or null lets the state
            // change proceed on a one-item collection holding Action.
            if (GetSideBar().HideExtenderIfAny(true) == false)
            {
                return;
            }

            GetWorkArea().DisableEnableActions([Action], enabledState);
        }

        private void SetWarningMode(WarningMode warningMode)
        {
            // Setting the mode already in effect pushes no undo entry.
            if (Action.WarningMode != warningMode)
            {
                UndoRedoManager.Push(new ActionWarningContract(Action, Action.WarningMode, warningMode));
                Action.WarningMode = warningMode;
            }
        }

        private void ToggleAutoStatus()
        {
            // The undo entry is created with the negated value before the flag is flipped.
            UndoRedoManager.Push(new NegatedActionDescriptor(Action, !Action.AutoStatus));
            Action.AutoStatus = !Action.AutoStatus;
        }

        private void ShowHelp()
        {
            Global.OpenActionHelp(_helpTopic);
        }

        #endregion

        /// <summary>
        /// Walks the logical tree of the editor's content and hands each known path or
        /// callable-unit control the project context: callable-unit controls get project, module
        /// and the action's first input; the four path controls get the project file path. Called
        /// on every content assignment and every full refresh.
        /// </summary>
        public void AutoInitializeProperties(object content)
        {
            // can only auto initialise if there's a logical tree
            if (content is not DependencyObject dependencyObject)
            {
                return;
            }

            foreach (var control in
                     WpfUtil.FindLogicalChildren<CallableUnitDefinitionControl>(dependencyObject))
            {
                // Action?.FirstInput passes null when no action is set.
                control.InitializeOpenButton(GetProject(), GetModule(), Action?.FirstInput);
            }

            foreach (var control in
                     WpfUtil.FindLogicalChildren<FilePathTextBox>(dependencyObject))
            {
                control.SetReferencePath(GetProjectFilePath());
            }

            foreach (var control in
                     WpfUtil.FindLogicalChildren<TypifiedFilePathControl>(dependencyObject))
            {
                control.ProjectFilePath = GetProjectFilePath();
            }

            foreach (var control in
                     WpfUtil.FindLogicalChildren<PathTextBox>(dependencyObject))
            {
                control.SetDocumentPath(GetProjectFilePath());
            }

            foreach (var control in
                     WpfUtil.FindLogicalChildren<TypifiedFolderPathControl>(dependencyObject))
            {
                control.ProjectFilePath = GetProjectFilePath();
            }
        }
    }
}
