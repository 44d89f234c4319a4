/*
 * Edits the current module's parameters on a cloned collection, so nothing reaches the module
 * until TryApply hands the clone to ParametersDialog.ApplyParameters. Refresh drives everything:
 * it re-clones the module's parameters, rebuilds the input rows and the calculated rows, then
 * updates visibility, the Apply/Revert buttons and the scroller height. Edits in a row are written
 * into the matching cloned parameter, and the buttons are enabled only while the clone differs
 * from the module. Change notifications from the dialog and the event hub also call Refresh, which
 * discards any unapplied edits. Subscriptions are added on Loaded and removed on Unloaded.
 */
namespace App {
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    
    
    internal sealed partial class ParametersEditor : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Working copy of the module's parameters, or null when the module has none; building
        /// rows, applying and the modification check all treat null as nothing to edit.
        /// </summary>
        private ParameterCollection editedParameters;
        
        public ParametersEditor() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
            this.Unloaded += new System.Windows.RoutedEventHandler(this.OnUnloaded);
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnSizeChanged);
            // Restores the last saved state of the calculated-parameters toggle;
            // CalculatedToggle_Click stores it back.
            this.CalculatedToggle.IsChecked = new System.Nullable<bool>(ModuleContext.GetSettings().ShowCalculatedParameters);
        }
        
        private void OnLoaded(object e, System.EventArgs s) {
            // In design mode the subscriptions and Refresh are skipped, since both read the live
            // module context.
            if (WpfUtil.IsDesignMode()) {
                return;
            }
            // Listens to both sources so parameter changes made elsewhere rebuild this editor;
            // OnUnloaded removes the same method from both.
            ParametersDialog.AddChangedHandler(new System.EventHandler(this.OnParametersChanged));
            ApplicationEventHub.Subscribe(new System.EventHandler(this.OnParametersChanged));
            this.Refresh();
        }
        
        /// <summary>
        /// Quando il control viene scaricato, deregistra l&apos;utente controllo al dispatcher.
        /// </summary>
        private void OnUnloaded(object e, System.Windows.RoutedEventArgs s) {
            ParametersDialog.RemoveChangedHandler(new System.EventHandler(this.OnParametersChanged));
            ApplicationEventHub.Unsubscribe(new System.EventHandler(this.OnParametersChanged));
        }
        
        /// <summary>
        /// Quando il control viene ridimensionato dall&apos;utente, ridimensiona il remaining height.
        /// </summary>
        private void OnSizeChanged(object e, System.Windows.SizeChangedEventArgs s) {
            this.UpdateScrollHeight();
        }
        
        private void OnParametersChanged(object e, System.EventArgs s) {
            this.Refresh();
        }
        
        private void UpdateScrollHeight() {
            if (this.ActualHeight > 0) {
                System.Windows.FrameworkElement visual = ((System.Windows.FrameworkElement)(this.ParameterScroll.Content));
                // Forces a layout pass so DesiredSize reflects rows that were just rebuilt.
                visual.UpdateLayout();
                // Example: ActualHeight 400, header 50 and buttons 40 leave 310. Content desiring
                // 200 gets 202, which fits. Content desiring 500 is clamped to 310. A negative
                // remainder becomes 0. Nothing happens before the control has a height.
                double remainingHeight = this.ActualHeight - WpfUtil.ActualHeightWithMargins(this.HeaderElement) - WpfUtil.ActualHeightWithMargins(this.ButtonPanel);
                double maxHeight = (visual.DesiredSize.Height + 2);
                if (remainingHeight < 0) {
                    remainingHeight = 0;
                }
                if (maxHeight > remainingHeight) {
                    maxHeight = remainingHeight;
                }
                this.ParameterScroll.Height = maxHeight;
            }
        }
        
        private void BuildParameterRows() {
            ParameterCollection calculated;
            // Detaches the handlers from the old rows before clearing them, so discarded rows stop
            // calling back into this editor.
            foreach (ParameterRow v in this.ParameterGrid.Children.OfType<ParameterRow>()) {
                v.RemoveValueChangedHandler(new System.EventHandler(this.OnParameterValueChanged));
                v.KeyDown -= new System.Windows.Input.KeyEventHandler(this.OnParameterKeyDown);
            }
            this.ParameterGrid.Children.Clear();
            this.ParameterGrid.RowDefinitions.Clear();
            if ((this.editedParameters == null)) {
                return;
            }
            // Rows are built from ExceptCalculated() of the clone, and that same collection is
            // passed to every editor that CreateEditor makes.
            calculated = this.editedParameters.ExceptCalculated();
            foreach (ParameterBase parameter in calculated) {
                TextBlock label = ControlFactory.CreateLabel(parameter.Name, new System.Nullable<System.Windows.Thickness>(new System.Windows.Thickness(10, 5, 10, 0)), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, true, false, null);
                WpfUtil.AddGridRow(this.ParameterGrid);
                // Each parameter takes two or three grid rows: a label, the editor and an optional
                // note. Every element goes into column 0 of the row just added.
                WpfUtil.AddToGrid(label, this.ParameterGrid, 0, (this.ParameterGrid.RowDefinitions.Count - 1));
                ParameterRow control = ParameterEditorPanel.CreateEditor(parameter, calculated);
                // The Tag links the row to its cloned parameter, which OnParameterValueChanged
                // updates.
                control.Tag = parameter;
                control.Value = parameter.Value;
                // With no current workspace, the path passed is null.
                control.SetSuggestionColumnPath(ModuleContext.GetCurrentWorkspace()?.FilePath);
                control.Margin = new System.Windows.Thickness(10, 5, 10, 5);
                control.KeyDown += new System.Windows.Input.KeyEventHandler(this.OnParameterKeyDown);
                control.AddValueChangedHandler(new System.EventHandler(this.OnParameterValueChanged));
                WpfUtil.AddGridRow(this.ParameterGrid);
                WpfUtil.AddToGrid(control, this.ParameterGrid, 0, (this.ParameterGrid.RowDefinitions.Count - 1));
                if (!string.IsNullOrEmpty(parameter.Note)) {
                    NoteBlock note = new NoteBlock();
                    note.Note = parameter.Note;
                    note.Margin = new System.Windows.Thickness(10, 3, 10, 5);
                    WpfUtil.AddGridRow(this.ParameterGrid);
                    WpfUtil.AddToGrid(note, this.ParameterGrid, 0, (this.ParameterGrid.RowDefinitions.Count - 1));
                }
            }
        }
        
        private void BuildCalculatedRows() {
            foreach (CalculatedParameterRow control in this.CalculatedGrid.Children.OfType<CalculatedParameterRow>()) {
                control.RemoveChangedHandler(new System.EventHandler(this.OnCalculatedChanged));
            }
            this.CalculatedGrid.Children.Clear();
            this.CalculatedGrid.RowDefinitions.Clear();
            if ((this.editedParameters == null)) {
                return;
            }
            // The toggle is shown only when the clone contains calculated parameters.
            WpfUtil.SetVisibility(this.editedParameters.HasCalculated(), this.CalculatedToggle);
            foreach (CalculatedParameter parameter in this.editedParameters.OnlyCalculated()) {
                TextBlock label = ControlFactory.CreateLabel(parameter.Name, new System.Nullable<System.Windows.Thickness>(new System.Windows.Thickness(10, 5, 10, 0)), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, true, false, null);
                WpfUtil.AddGridRow(this.CalculatedGrid);
                WpfUtil.AddToGrid(label, this.CalculatedGrid, 0, (this.CalculatedGrid.RowDefinitions.Count - 1));
                CalculatedParameterRow control = new CalculatedParameterRow();
                control.SetParameter(parameter);
                // Offers the names of every parameter in the clone, not only the calculated ones.
                control.SetAvailableNames(this.editedParameters.Names);
                control.Margin = new System.Windows.Thickness(10, 5, 10, 5);
                control.AddChangedHandler(new System.EventHandler(this.OnCalculatedChanged));
                WpfUtil.AddGridRow(this.CalculatedGrid);
                WpfUtil.AddToGrid(control, this.CalculatedGrid, 0, (this.CalculatedGrid.RowDefinitions.Count - 1));
                if (!string.IsNullOrEmpty(parameter.Note)) {
                    NoteBlock note = new NoteBlock();
                    note.Note = parameter.Note;
                    note.Margin = new System.Windows.Thickness(10, 3, 10, 5);
                    WpfUtil.AddGridRow(this.CalculatedGrid);
                    WpfUtil.AddToGrid(note, this.CalculatedGrid, 0, (this.CalculatedGrid.RowDefinitions.Count - 1));
                }
            }
        }
        
        public void Refresh() {
            // Set every time, but only visible when there are no parameters (see the visibility
            // calls below).
            this.TypeNameText.Text = string.Concat("Query \"", ModuleContext.GetCurrentModule().TypeName, "\" has no parameters.");
            bool hasParameters = ModuleContext.GetCurrentModule().Parameters.Any();
            if (hasParameters) {
                // Cloning keeps edits away from the module until they are applied; each Refresh
                // replaces the clone and so drops pending edits.
                this.editedParameters = ModuleContext.GetCurrentModule().Parameters.Clone();
            }
            else {
                this.editedParameters = null;
            }
            this.BuildParameterRows();
            this.BuildCalculatedRows();
            WpfUtil.SetVisibility(hasParameters, this.ParameterScroll, this.ButtonPanel);
            WpfUtil.SetVisibility((hasParameters == false), this.TypeNameText);
            this.UpdateButtons();
            this.UpdateScrollHeight();
        }
        
        private void UpdateButtons() {
            this.SetButtonsEnabled(this.HasModifications());
        }
        
        private void SetButtonsEnabled(bool status) {
            this.RevertButton.IsEnabled = status;
            this.ApplyButton.IsEnabled = status;
        }
        
        public bool HasModifications() {
            // Compares the clone with the module's current list element by element, in order,
            // using ParameterComparer. The result is false whenever there is no clone.
            return ((this.editedParameters != null) 
                        && (this.editedParameters.SequenceEqual(ModuleContext.GetCurrentModule().Parameters, new ParameterComparer(false)) == false));
        }
        
        public bool TryApply() {
            if ((this.editedParameters == null)) {
                // Having nothing to apply counts as success.
                return true;
            }
            // Stops at the first input row that fails validation; calculated rows are not
            // validated here.
            if ((this.ValidateAll() == false)) {
                return false;
            }
            // Returns whether ApplyParameters succeeded; the Apply button and the Enter key ignore
            // this result.
            return ParametersDialog.ApplyParameters(ModuleContext.GetCurrentModule(), this.editedParameters);
        }
        
        private bool ValidateAll() {
            foreach (ParameterRow control in this.ParameterGrid.Children.OfType<ParameterRow>()) {
                if ((control.Validate(null) == false)) {
                    return false;
                }
            }
            return true;
        }
        
        public void SetActive(bool reloadParameters) {
            // Reloading rebuilds from the module and throws away unapplied edits; Revert relies on
            // this.
            if (reloadParameters) {
                this.Refresh();
            }
        }
        
        private void ApplyButton_Click(object e, System.Windows.RoutedEventArgs s) {
            this.TryApply();
        }
        
        private void RevertButton_Click(object e, System.Windows.RoutedEventArgs s) {
            this.SetActive(true);
        }
        
        private void HeaderElement_Click(object e, System.Windows.RoutedEventArgs s) {
            ParametersDialog.ShowParametersDialog();
        }
        
        private void CalculatedToggle_Click(object e, System.Windows.RoutedEventArgs s) {
            // Shows or hides the calculated rows, saves the choice in settings and re-fits the
            // scroller, because the visible content height changed.
            WpfUtil.SetVisibility(this.CalculatedToggle.IsChecked.Value, this.CalculatedGrid);
            ModuleContext.GetSettings().ShowCalculatedParameters = this.CalculatedToggle.IsChecked.Value;
            this.UpdateScrollHeight();
        }
        
        private void OnParameterValueChanged(object e, System.EventArgs s) {
            try {
                ParameterRow control = ((ParameterRow)(e));
                ((ParameterBase)(control.Tag)).Value = control.Value;
                this.UpdateButtons();
            }
            catch (System.Exception exc) {
                ModuleContext.ReportError(exc, null);
            }
        }
        
        private void OnParameterKeyDown(object e, System.Windows.Input.KeyEventArgs s) {
            // Pressing Enter in any parameter editor applies, the same as the Apply button.
            if ((s.Key == System.Windows.Input.Key.Return)) {
                this.TryApply();
            }
        }
        
        private void OnCalculatedChanged(object e, System.EventArgs s) {
            try {
                // Rebuilds only the calculated rows from the clone after each change, then
                // recomputes the button state; the input rows are left as they are.
                this.BuildCalculatedRows();
                this.UpdateButtons();
            }
            catch (System.Exception exc) {
                ModuleContext.ReportError(exc, null);
            }
        }
    }
}
