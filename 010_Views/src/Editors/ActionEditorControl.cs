/*
 * Hosts one property editor for an action and surrounds it with a title, status bar, note area,
 * apply/revert/edit/close buttons and a context menu for disabling the action and choosing its
 * warning mode. SetEditor must come first, because nearly every member works through the editor
 * field. InitializeEditor subscribes to the editor's change event, and each change rebuilds a
 * ChangeLog from the editor's pending values; the apply and revert buttons are enabled only while
 * that log has changes. SaveEditor runs the same collection, then validates, applies, records
 * history, notifies listeners and refreshes the workspace. The content area's height is recomputed
 * after anything that can change its desired size.
 */
namespace Editors {
	using System;
	using System.Text;
	using Morph.CSContracts;
	using Morph.CSContracts.Actions;
	using Morph.CSContracts.Errors;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using Morph.CSContracts.Util;
	using Morph.Engine;
	internal sealed partial class ActionEditorControl : ActionEditorBase {
		/// <summary>
		/// Set only through SetEditor; members that check it for null do nothing until an editor is
		/// attached.
		/// </summary>
		private PropertyEditorBase editor;	
		/// <summary>
		/// Taken from the control's resources in the constructor; the four menu items below are
		/// found by name inside this menu's logical tree, and a name that matches nothing leaves
		/// that field null.
		/// </summary>
		private ContextMenu contextMenu;	
		private MenuItem disableMenuItem;	
		private MenuItem hideWarningsMenuItem;	
		private MenuItem warnMenuItem;	
		private MenuItem errorMenuItem;	
		/// <summary>
		/// Computed from the action in InitializeEditor and opened by both the folder link and the
		/// learn-more item.
		/// </summary>
		private string linkTarget;	
        public ActionEditorControl() {
            this.InitializeComponent();
			this.contextMenu = ((ContextMenu)(this.FindResource(ResourceLookup.GetString(167707741))));
			this.disableMenuItem = ((MenuItem)(LogicalTreeHelper.FindLogicalNode(this.contextMenu, ResourceLookup.GetString(167709626))));
			this.hideWarningsMenuItem = ((MenuItem)(LogicalTreeHelper.FindLogicalNode(this.contextMenu, ResourceLookup.GetString(167709609))));
			this.warnMenuItem = ((MenuItem)(LogicalTreeHelper.FindLogicalNode(this.contextMenu, ResourceLookup.GetString(167709584))));
			this.errorMenuItem = ((MenuItem)(LogicalTreeHelper.FindLogicalNode(this.contextMenu, ResourceLookup.GetString(167709683))));
		}
		private void OnSizeChanged(object e, SizeChangedEventArgs s) {
			this.UpdateContentHeight();
		}
		private void OnLoaded(object e, RoutedEventArgs s) {
			// These subscriptions are removed again in OnUnloaded, so a control taken out of the
			// tree no longer reacts to the panel's extender events.
			this.GetActionPanel().ExtenderShown += new EventHandler(this.OnExtenderStateChanged);
			this.GetActionPanel().ExtenderHidden += new EventHandler(this.OnExtenderStateChanged);
		}
		private void OnUnloaded(object e, RoutedEventArgs s) {
			// A new delegate built from the same target and method compares equal to the one
			// added, so this removes the earlier subscription.
			this.GetActionPanel().ExtenderShown -= new EventHandler(this.OnExtenderStateChanged);
			this.GetActionPanel().ExtenderHidden -= new EventHandler(this.OnExtenderStateChanged);
		}
		/// <summary>
		/// Fits contentHost into the space left after the fixed parts: ActualHeight 400 minus
		/// mainGrid 20, topPanel 60 and toolbarPanel 40 leaves 280, so content desiring 300 gets
		/// 302 clamped to 280, while content desiring 100 gets 102. Before the first layout
		/// ActualHeight is 0 and nothing is changed; any exception is logged rather than thrown.
		/// </summary>
		public void UpdateContentHeight() {
			try {
				if ((this.ActualHeight > 0)) {
					FrameworkElement content = (this.contentHost.Content as FrameworkElement);
					if ((content == null)) {
						return;
					}
					// Forces a layout pass so DesiredSize reflects the content's current state,
					// such as a note that was just edited.
					content.UpdateLayout();
					double availableHeight = (((this.ActualHeight 
								- WpfUtil.ActualHeightWithMargins(this.mainGrid)) 
								- WpfUtil.ActualHeightWithMargins(this.topPanel)) 
								- WpfUtil.ActualHeightWithMargins(this.toolbarPanel));
					double contentHeight = (content.DesiredSize.Height + 2);
					// Fixed parts taller than the control would give a negative height, which WPF
					// does not accept.
					if ((availableHeight < 0)) {
						availableHeight = 0;
					}
					if ((contentHeight > availableHeight)) {
						contentHeight = availableHeight;
					}
					this.contentHost.Height = contentHeight;
				}
			}
			catch (Exception error) {
				HistoryRecorder.LogError(error, null);
			}
		}
		/// <summary>
		/// Escape closes the editor, subject to ConfirmLeave, and Ctrl+Enter saves with project
		/// persistence and the module's AutoRun setting; marking the key handled keeps it from
		/// reaching the child controls, while base still runs for every key.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e) {
			if ((e.Key == Key.Escape)) {
				this.CloseEditor();
				e.Handled = true;
			}
			else {
				if (((e.Key == Key.Return) 
							&& ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))) {
					this.SaveEditor(true, true, this.GetModule().AutoRun);
					e.Handled = true;
				}
			}
			base.OnPreviewKeyDown(e);
		}
		public PropertyEditorBase GetEditor() {
			return this.editor;
		}
		public void SetEditor(PropertyEditorBase e) {
			this.editor = e;
			this.InitializeEditor();
		}
		/// <summary>
		/// ApplyProjectContext runs before RefreshProperties, so selectors and path boxes have the
		/// project and module before the editor loads its values. The change handler is attached
		/// last, after the initial refresh and button update.
		/// </summary>
		private void InitializeEditor() {
			this.RefreshStatusBar();
			this.editor.Margin = new Thickness(10, 0, 10, 0);
			this.editor.Container = this;
			this.contentHost.Content = this.editor;
			this.titleText.Text = this.editor.GetActionDisplayName();
			this.actionIcon.Source = OptionLists.GetActionIcon(this.GetAction().GetType());
			this.typeRun.Text = OptionLists.GetActionTypeName(this.GetAction());
			this.linkTarget = OptionLists.GetLinkTarget(this.GetAction());
			this.RefreshNote();
			this.ApplyProjectContext(this.editor.Content);
			this.editor.RefreshProperties();
			this.editor.SetInitialFocus();
			// The extender button is shown only for editors that have an extender, and only then
			// are its width and caption set.
			WpfUtil.SetVisibility(this.editor.HasExtender, this.extenderButton);
			if (this.editor.HasExtender) {
				this.extenderButton.Width = ((double)(this.editor.ExtenderButtonWidth));
				this.UpdateExtenderButton();
			}
			this.UpdateDisabledState();
			this.UpdateCommitButtons();
			this.UpdateContentHeight();
			this.editor.AddChangedHandler(new EventHandler(this.OnEditorChanged));
		}
		public void RefreshNote() {
			this.noteEditor.Note = this.GetAction().Note;
			// The note editor stays hidden while the note is null or empty.
			WpfUtil.SetVisibility((!(string.IsNullOrEmpty(this.GetAction().Note)) ? true : false), this.noteEditor);
		}
		private void RefreshStatusBar() {
			this.statusBar.SetHost(CommandContext.GetHost());
			this.statusBar.SetOwnerWindow(CommandContext.GetOwnerWindow());
			// The status bar is visible and lists errors only while the action is in the InError
			// state.
			var inError = (this.editor.GetAction().State == ActionState.InError ? true : false);
			WpfUtil.SetVisibility(inError, this.statusBar);
			if (inError) {
				this.statusBar.ShowErrors(this.editor.GetAction());
			}
		}
		/// <summary>
		/// Saves with the relative-path check on, without persisting the project, and with the
		/// module's AutoRun setting.
		/// </summary>
		public override bool Save() {
			return this.SaveEditor(true, false, this.GetModule().AutoRun);
		}
		/// <summary>
		/// Returns false when either validation fails or Apply throws, leaving the buttons as they
		/// were; otherwise returns true, even when nothing changed. excludes adds the relative-path
		/// check, persistenceTrigger persists the project afterwards, and autorun starts
		/// AutoRunner.
		/// </summary>
		public bool SaveEditor(bool excludes, bool persistenceTrigger, bool autorun) {
			// A fresh log tracks the action, then the editor writes its pending edits into it;
			// HasChanges decides whether there is anything to apply.
			ChangeLog changeLog = new ChangeLog();
			changeLog.Track(this.editor.GetAction());
			ChangeLog changes = changeLog;
			this.editor.CollectPropertyChanges(changes);
			if (!(this.editor.Validate())) {
				return false;
			}
			if ((excludes && !(this.editor.ValidateRelativePath()))) {
				return false;
			}
			if (changes.HasChanges()) {
				// History is recorded before Apply runs.
				HistoryRecorder.RecordChanges(this.editor.GetAction(), changes);
				try {
					this.editor.Apply();
				}
				catch (Exception error) {
					CommandContext.ShowError(error, ResourceLookup.GetString(167709658));
					return false;
				}
				// After a successful apply, listeners are notified, the action is marked edited
				// and revalidated, actions that depend on it are invalidated and the module's
				// callers are flagged for recalculation.
				ChangeNotifier.Notify(new ActionChangedArgs(changes, null));
				this.editor.GetAction().IsEdited = true;
				this.editor.GetAction().ValidateProperties();
				ModelServices.InvalidateDependentActions(this.GetModule(), this.editor.GetAction());
				this.GetModule().CallersRequireRecalculation = true;
				ColumnDialogs.Refresh();
			}
			// Runs whether or not anything changed: the extender is hidden and results, action
			// buttons and table status are refreshed.
			this.GetActionPanel().SetExtenderVisible(false);
			this.GetWorkspace().RefreshResults();
			this.GetWorkspace().RefreshActionButtons();
			this.GetWorkspace().RefreshTableStatus();
			if (autorun) {
				AutoRunner.Run();
			}
			if (persistenceTrigger) {
				this.GetWorkspace().PersistProject(false);
			}
			// The editor now matches the action, so apply and revert are turned off.
			this.SetCommitButtonsEnabled(false);
			return true;
		}
		/// <summary>
		/// initFocus decides only whether properties are reloaded into the editor; focus is set
		/// either way. The action is marked edited after every revert.
		/// </summary>
		public override void RevertEditor(bool initFocus = true) {
			if ((this.editor != null)) {
				this.editor.Revert();
				this.editor.GetAction().IsEdited = true;
				if (initFocus) {
					this.editor.RefreshProperties();
				}
				this.editor.SetInitialFocus();
				this.SetCommitButtonsEnabled(false);
				this.UpdateContentHeight();
			}
		}
		public void RefreshWorkspace() {
			this.GetWorkspace().Refresh();
		}
		public override void Refresh() {
			this.Refresh(false);
		}
		/// <summary>
		/// With keepState and an enabled apply button, that is, pending edits, it stops after the
		/// note and status bar so RefreshProperties does not overwrite the unsaved values.
		/// Otherwise it reapplies the project context and reloads everything.
		/// </summary>
		public void Refresh(bool keepState) {
			if ((this.editor != null)) {
				this.noteEditor.Note = this.GetAction().Note;
				WpfUtil.SetVisibility((!(string.IsNullOrEmpty(this.GetAction().Note)) ? true : false), this.noteEditor);
				this.RefreshStatusBar();
				if ((keepState 
							&& this.applyButton.IsEnabled)) {
					return;
				}
				this.ApplyProjectContext(this.editor.Content);
				this.editor.Container = this;
				this.editor.RefreshProperties();
				this.UpdateDisabledState();
				this.UpdateCommitButtons();
				this.UpdateContentHeight();
			}
		}
		public override void Dispose() {
			this.editor.Dispose();
		}
		public ActionBase GetAction() {
			// Returns null while no editor is attached.
			return this.GetEditor()?.GetAction();
		}
		private void OnExtenderStateChanged(object e, EventArgs s) {
			this.UpdateExtenderButton();
		}
		private void OnApplyClick(object e, RoutedEventArgs s) {
			this.SaveEditor(true, true, this.GetModule().AutoRun);
		}
		private void OnRevertClick(object e, RoutedEventArgs s) {
			this.RevertEditor(true);
		}
		private void OnEditClick(object e, RoutedEventArgs s) {
			this.RefreshWorkspace();
		}
		private void OnCloseClick(object e, RoutedEventArgs s) {
			this.CloseEditor();
		}
		private void OnExtenderClick(object e, RoutedEventArgs s) {
			// Toggles the panel's extender, then sets the button caption from the new state;
			// hiding also clears the extender's content before the editor is told the new
			// visibility.
			this.GetActionPanel().SetExtenderVisible((! this.GetActionPanel().IsExtenderVisible() ? true : false));
			if ((this.GetEditor() != null)) {
				if (this.GetActionPanel().IsExtenderVisible()) {
					this.extenderButton.Text = this.GetEditor().HideExtenderText;
				}
				else {
					this.extenderButton.Text = this.GetEditor().ShowExtenderText;
					this.GetActionPanel().SetExtenderContent(null);
				}
				this.GetEditor().ShowExtender(this.GetActionPanel().IsExtenderVisible());
			}
		}
		private void OnFolderLinkClick(object e, RoutedEventArgs s) {
			this.OpenLinkTarget();
		}
		private void OnNoteChanged(object e, NoteEventArgs s) {
			// The event is raised before the assignment so it can carry both the old note, still
			// on the action, and the new one.
			ChangeNotifier.Notify(new NoteChangedEvent(this.GetAction(), this.GetAction().Note, this.noteEditor.Note));
			this.GetAction().Note = this.noteEditor.Note;
			this.UpdateContentHeight();
			ColumnDialogs.Refresh();
			// If the action's table is shown in the workspace and has a button for this action,
			// that button's grid position is updated for the changed note.
			Morph.Controls.Workspace.WorkspaceTableControl tableControl = this.GetWorkspace().FindTableControl(this.GetAction().Table);
			if ((tableControl != null)) {
				ActionPopup actionButton = tableControl.FindActionButton(this.GetAction());
				if ((actionButton != null)) {
					GridMath.Update(actionButton);
				}
			}
		}
		private void OnActionLinkClick(object e, ObjectEventArgs<ActionBase> s) {
			this.GetWorkspace().SelectAction(s.Object);
		}
		private void OnModuleLinkClick(object e, ObjectEventArgs<Module> s) {
			this.GetWorkspace().ModuleTabs.OpenModule(s.Object);
		}
		private void OnMessageLinkClick(object e, ObjectEventArgs<Tuple<string, string>> s) {
			CommandContext.ShowMessage(s.Object.Item1, s.Object.Item2);
		}
		private void OnErrorDetailsClick(object e, ObjectEventArgs<Tuple<Error, Project>> s) {
			ModelExporter.ShowError(s.Object.Item1, s.Object.Item2, CommandContext.GetOwnerWindow(), true);
		}
		private void CloseEditor() {
			// ConfirmLeave returns a nullable result; only an explicit false cancels, while null
			// or true let the editor close.
			bool? canLeave = this.GetActionPanel().ConfirmLeave(false);
			if (!(canLeave.HasValue && (canLeave == false))) {
				this.GetActionPanel().SetExtenderContent(null);
				this.GetActionPanel().Close(true, true);
			}
		}
		private void SetCommitButtonsEnabled(bool activate) {
			this.applyButton.IsEnabled = activate;
			this.revertButton.IsEnabled = activate;
			// The edit button does not follow activate; it is enabled whenever an action is
			// present.
			this.editButton.IsEnabled = (this.GetAction() != null);
		}
		private void UpdateExtenderButton() {
			if ((this.editor == null)) {
				return;
			}
			if (this.editor.HasExtender) {
				this.extenderButton.Text = (this.GetActionPanel().IsExtenderVisible() 
							? this.editor.HideExtenderText 
							: this.editor.ShowExtenderText);
				// The image follows the same visible/hidden choice as the caption.
				this.extenderButton.Image = (this.GetActionPanel().IsExtenderVisible() 
							? ImageSourceLoader.Load(ResourceLookup.GetString(167709483)) 
							: ImageSourceLoader.Load(ResourceLookup.GetString(167709499)));
			}
		}
		/// <summary>
		/// Runs on every editor change, using the same collection as SaveEditor, so apply and
		/// revert are enabled exactly while pending edits exist.
		/// </summary>
		private void UpdateCommitButtons() {
			ChangeLog changeLog = new ChangeLog();
			changeLog.Track(this.editor.GetAction());
			ChangeLog changes = changeLog;
			this.editor.CollectPropertyChanges(changes);
			this.SetCommitButtonsEnabled(changes.HasChanges());
		}
		/// <summary>
		/// Returns null when there is no editor or no pending edit; otherwise it lets the editor
		/// prepare and returns the user's choice from ConfirmApply.
		/// </summary>
		public override bool? CanClose(bool showConfirmation) {
			if ((this.editor != null)) {
				ChangeLog changeLog = new ChangeLog();
				changeLog.Track(this.editor.GetAction());
				ChangeLog changes = changeLog;
				this.editor.CollectPropertyChanges(changes);
				if (changes.HasChanges()) {
					this.editor.BeforeApplyRevertDialog();
					return ActionDialogs.ConfirmApply(this, showConfirmation);
				}
			}
			return new bool? ();
		}
		private void OnMenuButtonClick(object e, RoutedEventArgs s) {
			this.contextMenu.PlacementTarget = this.menuButton;
			this.contextMenu.IsOpen = true;
		}
		private void OnEditNoteClick(object e, RoutedEventArgs s) {
			if (this.noteEditor.EditNote()) {
				WpfUtil.SetVisibility((!(string.IsNullOrEmpty(this.GetAction().Note)) ? true : false), this.noteEditor);
				this.UpdateContentHeight();
			}
		}
		private void OnToggleDisabledClick(object e, RoutedEventArgs s) {
			// Same rule as CloseEditor: only an explicit false from ConfirmLeave stops the toggle.
			bool? canLeave = this.GetActionPanel().ConfirmLeave(true);
			if (!(canLeave.HasValue && (canLeave == false))) {
				this.GetWorkspace().SetActionDisabled(!this.GetAction().IsDisabled);
				this.UpdateDisabledState();
			}
		}
		private void OnWarningModeSubmenuOpened(object e, RoutedEventArgs s) {
			// The check marks are set from the action's current mode each time the submenu opens,
			// so exactly the active mode is checked.
			this.hideWarningsMenuItem.IsChecked = (this.GetAction().WarningMode == WarningMode.Hide);
			this.warnMenuItem.IsChecked = (this.GetAction().WarningMode == WarningMode.Warn);
			this.errorMenuItem.IsChecked = (this.GetAction().WarningMode == WarningMode.Error);
		}
		private void OnWarningModeClick(object e, RoutedEventArgs s) {
			// Each item's Tag holds the name of a WarningMode member; the event is raised and the
			// mode set only when it actually changes.
			var warningMode = EnumUtil.GetEnumFromName<WarningMode>(((MenuItem)e).Tag.ToString());
			if ((this.GetAction().WarningMode != warningMode)) {
				ChangeNotifier.Notify(new WarningModeChangedEvent(this.GetAction(), this.GetAction().WarningMode, warningMode));
				this.GetAction().WarningMode = warningMode;
			}
		}
		private void OnLearnMoreClick(object e, RoutedEventArgs s) {
			this.OpenLinkTarget();
		}
		private void OnEnableClick(object e, RoutedEventArgs s) {
			// Unlike the toggle, this always sets the action to enabled.
			bool? canLeave = this.GetActionPanel().ConfirmLeave(true);
			if (!(canLeave.HasValue && (canLeave == false))) {
				this.GetWorkspace().SetActionDisabled(false);
				this.UpdateDisabledState();
			}
		}
		private void UpdateDisabledState() {
			if ((this.editor != null)) {
				this.disableMenuItem.IsEnabled = this.GetWorkspace().CanToggleDisabled(this.GetAction());
				// The header and the visible disable button both follow IsDisabled; the button
				// shows only while the action is disabled.
				this.disableMenuItem.Header = (this.GetAction().IsDisabled 
							? ResourceLookup.GetString(167709460) 
							: ResourceLookup.GetString(167709466));
				WpfUtil.SetVisibility(this.GetAction().IsDisabled, this.disableButton);
			}
		}
		private void OpenLinkTarget() {
			CommandContext.OpenLink(this.linkTarget);
		}
		/// <summary>
		/// Walks the logical tree under e and gives connector and module selectors the project and
		/// module, and every file or folder path control the project file path; anything that is
		/// not a DependencyObject is ignored.
		/// </summary>
		public void ApplyProjectContext(object e) {
			if (e is DependencyObject) {
				DependencyObject root = (DependencyObject)e;
				foreach (ConnectorSelector selector in WpfUtil.FindLogicalChildren<ConnectorSelector>(root)) {
					selector.Initialize(this.GetProject(), this.GetModule());
				}
				foreach (ModuleSelector moduleSelector in WpfUtil.FindLogicalChildren<ModuleSelector>(root)) {
					moduleSelector.Initialize(this.GetProject(), this.GetModule());
				}
				foreach (FilePathBox filePathBox in WpfUtil.FindLogicalChildren<FilePathBox>(root)) {
					filePathBox.SetProjectFilePath(this.GetProjectFilePath());
				}
				foreach (Morph.Controls.TypifiedFilePathControl filePathControl in WpfUtil.FindLogicalChildren<Morph.Controls.TypifiedFilePathControl>(root)) {
					filePathControl.ProjectFilePath = this.GetProjectFilePath();
				}
				foreach (FolderPathBox folderPathBox in WpfUtil.FindLogicalChildren<FolderPathBox>(root)) {
					folderPathBox.SetProjectFilePath(this.GetProjectFilePath());
				}
				foreach (Morph.Controls.TypifiedFolderPathControl folderPathControl in WpfUtil.FindLogicalChildren<Morph.Controls.TypifiedFolderPathControl>(root)) {
					folderPathControl.ProjectFilePath = this.GetProjectFilePath();
				}
			}
		}
		private void OnEditorChanged(object e, EventArgs s) {
			this.UpdateCommitButtons();
		}
    }
}
