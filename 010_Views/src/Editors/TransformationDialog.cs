using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.Engine;

namespace Editors
{
    /// <summary>
    /// Represents a transformation panel in the UI.
    /// </summary>
    internal sealed partial class TransformationDialog : DialogBase {
        /// <summary>
        /// Templated inner editing area for custom dialog.
        /// </summary>
        private TransformationEditorBase editor;

        /// <summary>
        /// Context menu coupled with the options button.
        /// </summary>
        private ContextMenu editMenu;

        /// <summary>
        /// The toggle disable menu item.
        /// </summary>
        private MenuItem toggleDisableItem;

        /// <summary>
        /// The URL of the context-specific online help.
        /// </summary>
        private String helpUrl;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransformationDialog"/> class.
        /// </summary>
        public TransformationDialog() {
            this.InitializeComponent();
            this.SizeChanged += this.HandleSizeChanged;
            this.Loaded += this.HandleLoaded;
            // The menu is declared as a resource rather than attached to a control, so it is
            // fetched here and opened from the options button.
            this.editMenu = (ContextMenu)this.FindResource("EditMenu");
            // Named items inside a resource are not generated as fields, so the item is found
            // through the logical tree.
            this.toggleDisableItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.editMenu, "ToggleDisableItem");
        }

        /// <summary>
        /// Handles the SizeChanged event of the panel.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event
        ///     data.</param>
        private void HandleSizeChanged(Object sender, SizeChangedEventArgs e) {
            this.FitEditorHeight();
        }

        /// <summary>
        /// Handles the <see cref="FrameworkElement.Loaded"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void HandleLoaded(Object sender, RoutedEventArgs e) {
            // The handlers are removed before being added, so loading the dialog again does not
            // attach them a second time.
            this.igy().ii1i1i1IIlll -= this.HandleExtenderShown;
            this.igy().I1iIil1Il1II -= this.HandleExtenderHidden;
            this.igy().ii1i1i1IIlll += this.HandleExtenderShown;
            this.igy().I1iIil1Il1II += this.HandleExtenderHidden;
        }

        /// <summary>
        /// Fits the height of the editing area to the panel.
        /// </summary>
        public void FitEditorHeight() {
            try {
                var content = this.EditorHost.Content as FrameworkElement;
                if (content == null) {
                    return;
                }
                // DesiredSize is not accurate until layout has run, so it is refreshed before the
                // height is computed.
                content.UpdateLayout(); //actual size not accurate until parent is recalculated - needed on form loading
                // The editor gets whatever height is left after the toolbar, header and button
                // rows, minus 50 for the margins. For example, an ActualHeight of 600 with those
                // rows taking 40 + 30 + 25 leaves 455.
                var available = this.ActualHeight - (this.ToolbarGrid.ActualHeight
                            + this.HeaderButton.ActualHeight
                            + this.ApplyButton.ActualHeight
                            + (20 + 30));
                // The extra 2 units stop a scrollbar from appearing when the content just fits.
                var desired = content.DesiredSize.Height + 2;
                if (available < 0) {
                    //deal with negative size 
                    available = 0;
                }
                // The host is capped at the available space so that the bottom buttons stay
                // visible; larger content scrolls.
                if (desired > available) {
                    desired = available;
                }
                this.EditorHost.Height = desired;
            } catch (Exception ex) {
                // Layout errors are only logged, because this method runs from SizeChanged and
                // must not throw.
                ActivityLog.brn(ex, null);
            }
        }

        /// <summary>
        /// Handles the PreviewKeyDown event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the
        ///     event data.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                this.CloseDialog();
            } else if (e.Key == Key.Return
                    && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)) {
                //ctrl+Enter is 'Apply and Run'
                this.SaveEdits(true, true, this.igz().AutoRun);
                // Setting Handled stops the Return key from reaching the focused editor control.
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Gets the content host's content.
        /// </summary>
        /// <returns>The content.</returns>
        public TransformationEditorBase GetEditor() {
            return this.editor;
        }

        /// <summary>
        /// Sets the content host's content.
        /// </summary>
        /// <param name="editor">The content.</param>
        public void SetEditor(TransformationEditorBase editor) {
            this.editor = editor;
            // The editor must be set before any method that reads this.editor; SetButtonsEnabled
            // and the Update methods all dereference it.
            this.InitializeEditor();
        }

        /// <summary>
        /// Set the GUI elements to be consistent with the current transformation.
        /// </summary>
        private void InitializeEditor() {
            this.UpdateErrorPanel();
            this.editor.Margin = new Thickness(10, 0, 10, 0);
            this.editor.SetEditorContext(this);
            this.EditorHost.Content = this.editor;
            this.TitleText.Text = this.editor.GetTransformationDisplayName();
            this.TypeIcon.Source = ImageProvider.cfp(this.GetTransformation().GetType());
            this.DescriptionRun.Text = ImageProvider.cfq(this.GetTransformation());
            this.helpUrl = ImageProvider.ixt(this.GetTransformation());
            this.NoteBox.Note = this.GetTransformation().Note;
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.GetTransformation().Note), this.NoteBox);
            this.editor.ShowProperties();
            this.editor.SetInitialFocus();

            // set constant extender button properties
            WpfUtil.SetVisibility(this.editor.HasExtender, this.ExtenderButton);
            if (this.editor.HasExtender) {
                this.ExtenderButton.Width = this.editor.ExtenderButtonWidth;
                this.UpdateExtenderButton();
            }

            //IsDisabled property
            this.UpdateDisabledState();

            this.UpdateButtonStates();
            this.FitEditorHeight();
            // The changed handler is added only after the initial UI state has been set, so setup
            // code does not trigger button updates.
            this.editor.AddChangedHandler(this.HandleEditorChanged);
            this.editor.PerformInitialActions();
        }

        /// <summary>
        /// Shows the errors of the transformation if it is in the error state.
        /// </summary>
        private void UpdateErrorPanel() {
            Boolean hasErrors;
            // The assignment inside the call both sets the panel's visibility and records the
            // result for the check that follows.
            WpfUtil.SetVisibility(hasErrors = this.editor.GetTransformation().State
                            == TransformationState.Error, this.StatusPanel);
            if (hasErrors) {
                this.StatusPanel.ShowErrors(this.editor.GetTransformation());
            }
        }

        /// <summary>
        /// Applies the edits, validating the relative path and running if auto-run is on.
        /// </summary>
        /// <returns>Boolean indicating if transformation was applied.</returns>
        public override Boolean ApplyChanges() {
            return this.SaveEdits(true, false, this.igz().AutoRun);
        }

        /// <summary>
        /// Applies the transformation properties.
        /// </summary>
        /// <param name="validatePath">Whether to validate the relative path field or not.</param>
        /// <param name="refreshGrid">if set to <c>true</c> [refresh grid].</param>
        /// <param name="run">if set to <c>true</c> [run].</param>
        /// <returns>Boolean indicating if transformation was applied.</returns>
        public Boolean SaveEdits(Boolean validatePath, Boolean refreshGrid, Boolean run) {
            var changes = new ChangeRecorder();
            // Pending changes are found by recording the transformation and then letting the
            // editor report the property differences.
            changes.bgv(this.editor.GetTransformation());

            this.editor.HandlePropertyChange(changes);

            // If validation fails, nothing is applied and the Apply and Revert buttons keep their
            // state.
            if (!this.editor.Validate()) {
                return false;
            }

            if (validatePath && !this.editor.ValidateRelativePath()) {
                return false;
            }

            if (changes.ipm()) {
                // log info - needs to be before Apply()
                ActivityLog.brn(this.editor.GetTransformation(), changes);
                try {
                    this.editor.Apply();
                } catch (Exception ex) {
                    AppContext.alg(ex, StringTable.ade(-272389150));
                    // If Apply fails, the method returns before the undo command is pushed, so no
                    // undo entry is created for the failed change.
                    return false;
                }

                this.aht().gwo(new ApplyEditCommand(this.aht(), changes, null));

                this.editor.GetTransformation().IsEdited = true;

                this.editor.GetTransformation().ValidateProperties(this.igz());

                //need to also collect parameters (as part of validation) so dependent
                //transformations know they are dependent now
                this.editor.GetTransformation().RefParameterNames = new List<String>();
                this.editor.GetTransformation().CollectParameterNames();

                //
                // Reverse dependency invalidation. Some transformations can become dependent on certains
                // types of parameters and need to have their caches redone.
                //
                ModelServices.InvalidateDependentTransformations(this.igz(), this.editor.GetTransformation());
                this.aht().gxl();
                AppContext.amk();
            }
            // The steps from here on run even when nothing changed, so Apply still refreshes the
            // views and can still run the project.
            this.igy().duq(false);
            this.aht().gxq();
            this.aht().gxm();
            this.aht().gxp();
            if (run) {
                ViewUpdater.aet();
            }
            if (refreshGrid) {
                this.aht().gwt(false);
            }
            this.SetButtonsEnabled(false); //disable apply/revert buttons
            return true;
        }

        /// <summary>
        /// Reverts changes to the transformation.
        /// </summary>
        /// <param name="showProperties">Whether to show the properties again.</param>
        public override void RevertChanges(Boolean showProperties = true) {
            if (this.editor != null) {
                this.editor.Revert();
                // Reverting also marks the transformation as edited.
                this.editor.GetTransformation().IsEdited = true;
                if (showProperties) {
                    this.editor.ShowProperties();
                }
                this.editor.SetInitialFocus();
                this.SetButtonsEnabled(false); //disable apply/revert buttons
                this.FitEditorHeight();
            }
        }

        /// <summary>
        /// Prompts the user to delete a single transformation. Functionality is called when the Delete
        /// button is clicked.
        /// </summary>
        public void RemoveTransformation() {
            //table, create ddt
            if (this.editor.GetTransformation() != this.editor.GetTransformation().Table.SourceTransformation) {
                this.aht().gxd();
                return;
            }
            //confirm if more than one transform in a table
            if (this.editor.GetTransformation().Table.Transformations.Count == 1
                    || MessageBoxUtil.YesNoMessageBox(StringTable.ade(-272389239), null)) {
                this.aht().gwx();
            }
        }

        /// <summary>
        /// Refreshes the panel from the model.
        /// </summary>
        public override void RefreshState() {
            this.RefreshFromModel(false);
        }

        /// <summary>
        /// Refreshes the panel from the model.
        /// </summary>
        /// <param name="skipIfEdited">if set to <c>true</c>, the editor is not refreshed while there are
        ///     unapplied edits.</param>
        public void RefreshFromModel(Boolean skipIfEdited) {
            if (this.editor != null) {
                this.NoteBox.Note = this.GetTransformation().Note;
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.GetTransformation().Note), this.NoteBox);

                //show table status
                this.UpdateErrorPanel();

                // While Apply is enabled there are unapplied edits, so the editor fields are left
                // as they are; the note and error panel above are refreshed regardless.
                if (skipIfEdited && this.ApplyButton.IsEnabled) {
                    return;
                }

                this.editor.ShowProperties();
                this.UpdateDisabledState();
                this.UpdateButtonStates();
                this.FitEditorHeight();
            }
        }

        /// <summary>
        /// Cleanup the underlying panel.
        /// </summary>
        public override void Dispose() {
            this.igy().ii1i1i1IIlll -= this.HandleExtenderShown;
            this.igy().I1iIil1Il1II -= this.HandleExtenderHidden;
            // This call assumes an editor was set; Dispose on a dialog without an editor throws.
            this.editor.Dispose();
        }

        /// <summary>
        /// Gets the transformation contained within.
        /// </summary>
        /// <returns>The transformation, or <c>null</c> if there is no editor.</returns>
        public Morph.CSContracts.Transformations.TransformationBase GetTransformation() {
            return this.GetEditor() != null ? this.GetEditor().GetTransformation() : null;
        }

        /// <summary>
        /// Handles the Click event of the apply button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event
        ///     data.</param>
        private void HandleApplyClick(Object sender, RoutedEventArgs e) {
            this.SaveEdits(true, true, this.igz().AutoRun);
        }

        /// <summary>
        /// Handles the Click event of the revert button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event
        ///     data.</param>
        private void HandleRevertClick(Object sender, RoutedEventArgs e) {
            this.RevertChanges(true);
        }

        /// <summary>
        /// Handles the Click event of the delete button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event
        ///     data.</param>
        private void HandleDeleteClick(Object sender, RoutedEventArgs e) {
            this.RemoveTransformation();
        }

        /// <summary>
        /// Handles the Click event of the close button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event
        ///     data.</param>
        private void HandleCloseClick(Object sender, RoutedEventArgs e) {
            this.CloseDialog();
        }

        /// <summary>
        /// Handles the Click event of the extender button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event
        ///     data.</param>
        private void HandleExtenderClick(Object sender, RoutedEventArgs e) {
            // The extender state is flipped first, and the button text is then read from that new
            // state.
            this.igy().duq(!this.igy().jhy());

            //update panel if still exists
            if (this.GetEditor() != null) {
                if (this.igy().jhy()) {
                    this.ExtenderButton.I1iIil1Il1II = this.GetEditor().HideExtenderText;
                } else {
                    this.ExtenderButton.I1iIil1Il1II = this.GetEditor().ShowExtenderText;
                    // Hiding the extender also clears the value stored through dup.
                    this.igy().dup(null);
                }
                this.GetEditor().ShowExtender(this.igy().jhy());
            }
        }

        /// <summary>
        /// Handles the Click event of the help link.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event
        ///     data.</param>
        private void HandleHelpLinkClick(Object sender, RoutedEventArgs e) {
            this.OpenHelp();
        }

        /// <summary>
        /// Handles a change of the note of the transformation.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void HandleNoteChanged(Object sender, ValueChangingEventArgs e) {
            // The undo command is built from the old note, so it must be created before the new
            // note is written to the model.
            AppContext.iih().gwo(new NoteEditCommand(this.aht(), this.GetTransformation(), this.GetTransformation().Note, this.NoteBox.Note));
            this.GetTransformation().Note = this.NoteBox.Note;
            this.aht().gxl();
            this.FitEditorHeight();
            AppContext.amk(); // update transformation list icons
        }

        /// <summary>
        /// Performs the dialog close action.
        /// </summary>
        private void CloseDialog() {
            Boolean? result = this.igy().jii(false);
            // Both true and null let the dialog close; only an explicit false from the prompt
            // keeps it open.
            if (result != false) {
                this.igy().dup(null);
                this.igy().dup(true);
            }
        }

        /// <summary>
        /// Sets the state of the apply and revert buttons.
        /// </summary>
        /// <param name="enabled">enable or disable buttons</param>
        private void SetButtonsEnabled(Boolean enabled) {
            this.ApplyButton.IsEnabled = enabled;
            this.RevertButton.IsEnabled = enabled;
            // The delete button depends only on there being a transformation, not on whether there
            // are pending edits.
            this.InfoButton.IsEnabled = this.editor.GetTransformation() != null;
        }

        /// <summary>
        /// Visual update for extender button.
        /// </summary>
        private void UpdateExtenderButton() {
            if (this.editor == null) {
                return;
            }

            if (this.editor.HasExtender) {
                this.ExtenderButton.I1iIil1Il1II = this.igy().jhy()
                        ? this.editor.HideExtenderText : this.editor.ShowExtenderText;
                this.ExtenderButton.Image = this.igy().jhy()
                        ? AppContext.ijk(StringTable.ade(-272389513)) : AppContext.ijk(StringTable.ade(-272389561));
            }
        }

        /// <summary>
        /// Sets the state of the apply and revert buttons from the pending changes.
        /// </summary>
        private void UpdateButtonStates() {
            var changes = new ChangeRecorder();
            changes.bgv(this.editor.GetTransformation());

            this.editor.HandlePropertyChange(changes);
            this.SetButtonsEnabled(changes.ipm());
        }

        /// <summary>
        /// Asks the user what to do with the pending changes, if there are any.
        /// </summary>
        /// <param name="allowCancel">Passed on to the prompt.</param>
        /// <returns>The answer of the prompt, or <c>null</c> if there are no pending changes.</returns>
        public override Nullable<Boolean> CommitChanges(Boolean allowCancel) {
            var changes = new ChangeRecorder();
            changes.bgv(this.editor.GetTransformation());

            this.editor.HandlePropertyChange(changes);
            if (changes.ipm()) {
                // The prompt is shown only when there are pending changes; null tells the caller
                // there was nothing to commit.
                return ErrorPromptDialog.Prompt(this, allowCancel);
            }
            return null;
        }

        /// <summary>
        /// Opens the context menu when the user clicks the options button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void HandleOptionsClick(Object sender, RoutedEventArgs e) {
            this.editMenu.PlacementTarget = this.OptionsButton;
            this.editMenu.IsOpen = true;
        }

        /// <summary>
        /// Handles clicks of the context menu item that edits the note.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event
        ///     data.</param>
        private void HandleEditNoteClick(Object sender, RoutedEventArgs e) {
            if (this.NoteBox.cvv()) {
                this.RefreshState();
            }
        }

        /// <summary>
        /// Handles clicks of the context menu, which toggles the <see cref="ModelObject.IsDisabled"/>
        /// property.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event
        ///     data.</param>
        private void HandleToggleDisableClick(Object sender, RoutedEventArgs e) {
            // The command toggles IsDisabled; the UI is refreshed afterwards because the command
            // does not update it.
            this.aht().gwo(!this.GetTransformation().IsDisabled);
            this.UpdateDisabledState();
        }

        /// <summary>
        /// Performs the action that is raised when clicking the help menu item.
        /// </summary>
        /// <param name="sender">The <see cref="object"/> sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void HandleHelpClick(Object sender, RoutedEventArgs e) {
            this.OpenHelp();
        }

        /// <summary>
        /// Handles clicks of the disabled badge, which resets the <see cref="ModelObject.IsDisabled"/>
        /// property.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event
        ///     data.</param>
        private void HandleEnableClick(Object sender, RoutedEventArgs e) {
            this.aht().gwo(false);
            this.UpdateDisabledState();
        }

        /// <summary>
        /// Update disable/Enable UI based on model data.
        /// </summary>
        private void UpdateDisabledState() {
            if (this.editor != null) {
                // The table's source transformation cannot be disabled, so the menu item is
                // disabled for it.
                this.toggleDisableItem.IsEnabled = this.GetTransformation() != this.GetTransformation().Table.SourceTransformation;
                this.toggleDisableItem.Header = this.GetTransformation().IsDisabled ? StringTable.ade(-272389610) : StringTable.ade(-272389536);
                WpfUtil.SetVisibility(this.GetTransformation().IsDisabled, this.DisabledBadge);
            }
        }

        /// <summary>
        /// Opens the context-specific online Help.
        /// </summary>
        private void OpenHelp() {
            AppContext.ijp(this.helpUrl);
        }

        /// <summary>
        /// Handles the showing of the extender.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void HandleExtenderShown(Object sender, EventArgs e) {
            this.UpdateExtenderButton();
        }

        /// <summary>
        /// Handles the hiding of the extender.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void HandleExtenderHidden(Object sender, EventArgs e) {
            this.UpdateExtenderButton();
        }

        /// <summary>
        /// Handles changes made in the editor.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void HandleEditorChanged(Object sender, EventArgs e) {
            this.UpdateButtonStates();
        }
    }
}
