/*
 * Modal dialog that edits a new parameter's name, value and note and commits it to the model as an
 * undoable command. EditParameter makes the name unique among the existing names, opens the dialog
 * and returns the parameter only on a true DialogResult. On Loaded the controls are filled and the
 * model's parameter collection is cloned as a before-snapshot. The confirm button or Enter in the
 * name box validates the input, then saves. Saving adds the parameter, runs a change list from the
 * snapshot to the updated collection through the command manager, and re-evaluates all parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;

namespace Views
{
    /// <summary>
    /// Interaction logic for ParameterEditorDialog.xaml
    /// </summary>
    internal sealed partial class ParameterEditorDialog : MorphWindow {
        private Parameter parameter;
        private ParameterCollection cachedParameters;

        public ParameterEditorDialog() {
            InitializeComponent();
            Loaded += new RoutedEventHandler(ParameterEditor_Loaded);
        }

        public Parameter GetParameter() {
            return parameter;
        }

        private void SetParameter(Parameter pParameter) {
            parameter = pParameter;
        }

        /// <summary>
        /// This replaces the base window's fixed, content-sized layout with a resizable one; the
        /// base call runs first so these settings take effect.
        /// </summary>
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        private void ParameterEditor_Loaded(object sender, EventArgs e) {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            LocalizeControls<Button>("btn_OK", new string[0]);

            SetValuesOfControls();
            
            NameTextBox.Focus();
        }

        private void SetValuesOfControls() {
            // This clone is the "before" state for CreateParameterUndoValueUpdate. It has to be
            // taken before SaveValuesFromControls adds the parameter to the live collection.
            cachedParameters = AppContext.GetModel().Parameters.Clone();

            SetNameParam(GetParameter().Name);
            ValueBox.Parameter = GetParameter();
            SetNoteParam(GetParameter().Note);
        }

        private bool SaveValuesFromControls() {
            bool valid = ValidateParameter();
            // On a validation failure, returning false keeps the dialog open so the user can
            // correct the input.
            if (!valid) { return false; }

            try {
                GetParameter().Name = GetNameParam();
                GetParameter().Note = GetNoteParam();

                // The parameter is added before the change list is built, so the snapshot and the
                // live collection differ by this parameter.
                AppContext.GetModel().Parameters.Add(GetParameter());

                ChangeList updateBackend = CreateParameterUndoValueUpdate();
                ActionLogger.Log(updateBackend);
                AppContext.GetCommandManager().Prepare();
                AppContext.GetCommandManager().Execute(new CommandAction(AppContext.GetCommandManager(), updateBackend, null));
                Morph.Engine.Parameters.Evaluate(Morph.Engine.EvaluationContext.GlobalExpressionContext(AppContext.GetModel()));
            } catch (Exception ex) {
                ShowError(ex, null);
            }

            return true;
        }

        private bool ValidateParameter() {
            if (!InputValidator.CheckLength(NameTextBox, "Parameter Name", false, null)) { return false; }

            if (!Morph.CSContracts.Util.ValidationUtil.IsValidParameterName(NameTextBox.Text)) {
                NameTextBox.Focus();
                DialogService.Warning(StringTable.Get(-891149463), this);
                return false;
            }

            if (!ValueBox.ValidateValue()) { return false; }

            // Duplicate check on existing names plus the typed name. For example, existing
            // ["a","b"] and typed "a" give ["a","b","a"], which contains a duplicate, so the
            // warning is shown and the save is refused.
            List<string> l = AppContext.GetModel().Parameters.Names.ToList();
            l.Add(GetNameParam());

            if (CollectionChecks.HasItems(StringUtil.GetDuplicateStrings(l, false))) {
                NameTextBox.Focus();
                DialogService.Warning(StringTable.Get(-891149500), this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The change list records the transition from cachedParameters to the current collection,
        /// labelled with a localized description.
        /// </summary>
        private ChangeList CreateParameterUndoValueUpdate() {
            ChangeList wrapper = new ChangeList(AppContext.GetModel());
            wrapper.CreateParameterValueUpdate(
                StringTable.Get(-891065018), cachedParameters, AppContext.GetModel().Parameters);
            return wrapper;
        }

        private void NameTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            // Enter in the name box acts like the confirm button.
            if (e.Key == Key.Return) {
                if (SaveValuesFromControls()) { DialogResult = true; }
            }
        }

        private string GetNameParam() {
            return NameTextBox.Text;
        }

        private void SetNameParam(string name) {
            NameTextBox.Text = name;
        }

        private string GetNoteParam() {
            return NoteTextBox.Text;
        }

        private void SetNoteParam(string note) {
            NoteTextBox.Text = note;
        }

        public static Parameter EditParameter(string name, ParameterType type, string note) {
            // ShowDialog returns bool?, so comparing with true returns the parameter only for
            // true. Both false and null return null.
            bool changed = true;

            // The initial name is adjusted against the existing names before the dialog opens. The
            // user can still type a duplicate, which ValidateParameter catches.
            name = NameUniquifier.DoNameSubstitution(name, AppContext.GetModel().Parameters.Names);

            ParameterEditorDialog editor = new ParameterEditorDialog();
            editor.SetParameter(new Parameter(name, type, note));

            if (editor.ShowDialog() == changed) {
                return editor.GetParameter();
            }
            return null;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e) {
            if (SaveValuesFromControls()) { DialogResult = true; }
        }
    }
}
