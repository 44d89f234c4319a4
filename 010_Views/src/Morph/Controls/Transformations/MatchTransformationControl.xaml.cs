/*
 * Edits a match action's settings in a WPF form. ShowPropertiesOverride loads the action's current
 * values into the controls and shows warnings. GetPropertyChangesOverride records each property
 * whose control value differs from the action's. Validate checks the selections, and Apply copies
 * the control values back onto the action. Edit distance is only compared and written in Fuzzy
 * mode, and the event handlers keep the no-match radio buttons, the default value control, the
 * lookup column list and the edit-distance panel consistent with each other.
 */
using System;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Morph.Controls.Transformations {
    internal partial class MatchActionControl {
        public MatchActionControl() {
            InitializeComponent();
            // The EditDistance getter reads the selected item back with Convert.ToInt32, so the
            // list items must be convertible to int.
            cboEditDistance.ItemsSource = CollectionUtil.IntList(0, 9, 1);
        }

        /// <summary>
        /// Casts the inherited Action on every access, so an Action that is not a MatchAction
        /// throws InvalidCastException here.
        /// </summary>
        public MatchAction CastedTransformation => (MatchAction)Action;

        public override void ShowPropertiesOverride() {
            // The text is cleared first because the second message is appended with +=. With one
            // table in the module, no lookup table name and an uncalculated first input, the label
            // shows both messages joined.
            lblPrevalidation1.Text = null;
            if (GetModule().Tables.Count == 1 && string.IsNullOrEmpty(CastedTransformation.LookupTableName)) {
                lblPrevalidation1.Text = MatchTransformationTexts.LookupTableIsNotSetWhereExactlyOneAreAvailableForLookup;
            }
            if (!CastedTransformation.IsFirstInputCalculated) {
                lblPrevalidation1.Text += MatchTransformationTexts.PreviousBlockHasNotBeenRunYet(Action.DisplayName);
            }
            // The label is shown only when at least one of the two messages was set.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblPrevalidation1.Text), lblPrevalidation1);
            cboColumnName.Initialize(GetKnownColumns(CastedTransformation.ColumnName), CastedTransformation.ColumnName);
            // A stored lookup table name with no resolved table object loads the combo by that
            // name; otherwise it loads by the table object.
            if (!string.IsNullOrEmpty(CastedTransformation.LookupTableName) && CastedTransformation.LookupTable == null) {
                cboLookupTable.LoadTables(GetModule().Tables, CastedTransformation.LookupTableName, CastedTransformation.Table, false, null);  // false = CastedTransformation.Table is currently not in the project's tables but this could change when transformation editor is open (e.g. preview was invoked). Earlier tables may have been changed...
            }
            else {
                cboLookupTable.LoadTables(GetModule().Tables, CastedTransformation.LookupTable, CastedTransformation.Table, null);
            }
            // ShowLookupColumns reads LookupTable from cboLookupTable's selection, so it has to
            // run after the table combo is loaded.
            ShowLookupColumns();
            cboMatchMode.Initialize(CastedTransformation.MatchMode);
            EditDistance = CastedTransformation.EditDistance;
            CaseSensitive = CastedTransformation.CaseSensitive;
            NoMatchOption = CastedTransformation.NoMatchOption;
            // FirstInput.Dataset is only read once the first input is calculated; otherwise the
            // default value control keeps whatever column names it had.
            if (CastedTransformation.IsFirstInputCalculated) {
                ctlDefaultValue.ColumnNames = CastedTransformation.FirstInput.Dataset.FieldNames;
            }
            // The control receives the result of Clone() rather than the action's own
            // DefaultValue, and GetPropertyChangesOverride later compares the two with Equals.
            DefaultValue = CastedTransformation.DefaultValue.Clone();
        }

        public override void SetInitialFocus() {
            cboColumnName.Focus();
        }

        /// <summary>
        /// Each entry records the property name, the action's current value and the control's new
        /// value.
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges) {
            if (ColumnName != CastedTransformation.ColumnName) {
                propertyChanges.Append(nameof(MatchAction.ColumnName), CastedTransformation.ColumnName, ColumnName);
            }
            if (LookupTable != CastedTransformation.LookupTable) {
                propertyChanges.Append(nameof(MatchAction.LookupTable), CastedTransformation.LookupTable, LookupTable);
                // LookupTableName is recorded only when a table is selected; clearing the table
                // records just the LookupTable change.
                if (LookupTable != null) {
                    propertyChanges.Append(nameof(MatchAction.LookupTableName), CastedTransformation.LookupTableName, LookupTable.Name);
                }
            }
            if (LookupColumnName != CastedTransformation.LookupColumnName) {
                propertyChanges.Append(nameof(MatchAction.LookupColumnName), CastedTransformation.LookupColumnName, LookupColumnName);
            }
            if (MatchMode != CastedTransformation.MatchMode) {
                propertyChanges.Append(nameof(MatchAction.MatchMode), CastedTransformation.MatchMode, MatchMode);
            }
            if (CaseSensitive != CastedTransformation.CaseSensitive) {
                propertyChanges.Append(nameof(MatchAction.CaseSensitive), CastedTransformation.CaseSensitive, CaseSensitive);
            }
            if (NoMatchOption != CastedTransformation.NoMatchOption) {
                propertyChanges.Append(nameof(MatchAction.NoMatchOption), CastedTransformation.NoMatchOption, NoMatchOption);
            }
            // Compared with Equals called on the control's value.
            if (!DefaultValue.Equals(CastedTransformation.DefaultValue)) {
                propertyChanges.Append(nameof(MatchAction.DefaultValue), CastedTransformation.DefaultValue, DefaultValue);
            }
            // In any other mode, a changed edit distance is not recorded, e.g. 2 changed to 3
            // while not Fuzzy yields no entry.
            if (MatchMode == MatchMode.Fuzzy && EditDistance != CastedTransformation.EditDistance) {
                propertyChanges.Append(nameof(MatchAction.EditDistance), CastedTransformation.EditDistance, EditDistance);
            }
        }

        public override void Apply() {
            CastedTransformation.ColumnName = ColumnName;
            CastedTransformation.LookupTable = LookupTable;
            CastedTransformation.LookupColumnName = LookupColumnName;
            CastedTransformation.MatchMode = MatchMode;
            CastedTransformation.CaseSensitive = CaseSensitive;
            CastedTransformation.NoMatchOption = NoMatchOption;
            CastedTransformation.DefaultValue = DefaultValue;
            // Mirrors the Fuzzy-only rule of GetPropertyChangesOverride, so the action keeps its
            // old edit distance in other modes.
            if (MatchMode == MatchMode.Fuzzy) {
                CastedTransformation.EditDistance = EditDistance;
            }
        }

        /// <summary>
        /// Stops at the first failing check, in the order: column, lookup table, lookup column,
        /// table dependency, then default value.
        /// </summary>
        public override bool Validate() {
            if (!cboColumnName.ValidateSelection(MatchTransformationTexts.Column, null)) {
                return false;
            }
            if (!cboLookupTable.EnsureSelected(MatchTransformationTexts.LookupTable, null)) {
                return false;
            }
            if (!cboLookupColumnName.ValidateSelection(MatchTransformationTexts.LookupColumn, null)) {
                return false;
            }
            // The dependency check runs only when a lookup table is actually selected.
            if (LookupTable != null) {
                if (!ValidationHelper.ValidateTableDependency(Action, LookupTable, cboLookupTable, MatchTransformationTexts.MatchTransformation)) {
                    return false;
                }
            }
            // A default value is required only when the UseDefault option is chosen.
            if (NoMatchOption == NoMatchOption.UseDefault) {
                if (!ctlDefaultValue.ValidateRequired(MatchTransformationTexts.DefaultValue)) {
                    return false;
                }
            }
            return true;
        }

        private void ShowLookupColumns() {
            // The lookup column row is shown if a table is selected or a table name is stored on
            // the action.
            WpfUtil.SetVisibility(LookupTable != null || !string.IsNullOrEmpty(CastedTransformation.LookupTableName), tbLookupColumnName, cboLookupColumnName);
            lblPrevalidation2.Text = null;
            // A stored name with no resolved table, while the combo is still at index 0, means the
            // user must pick a table.
            if (!string.IsNullOrEmpty(CastedTransformation.LookupTableName) && CastedTransformation.LookupTable == null && cboLookupTable.GetSelectedIndex()==0) {
                lblPrevalidation2.Text = MatchTransformationTexts.LookupTableMustBeSelected;
            }
            else if (LookupTable != null && !LookupTable.Output.IsCalculated()) {
                lblPrevalidation2.Text = MatchTransformationTexts.LookupTableIsNotCalculatedYet;
            }
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblPrevalidation2.Text), lblPrevalidation2);
            // Uses the lookup table's output field names when they exist; otherwise offers only
            // the stored column name so the current value stays selectable.
            if (LookupTable != null && LookupTable.Output.IsCalculated()) {
                cboLookupColumnName.Initialize(LookupTable.Output.Dataset.FieldNames, CastedTransformation.LookupColumnName);
            }
            else {
                cboLookupColumnName.Initialize(new[] {CastedTransformation.LookupColumnName}, CastedTransformation.LookupColumnName);
            }
            // Visibility may have changed above, so the container is resized; a null Container is
            // skipped.
            Container?.Resize();
        }

        public string ColumnName => cboColumnName.SelectedValue;

        private Table LookupTable => cboLookupTable.GetSelectedTable();

        public string LookupColumnName => cboLookupColumnName.SelectedValue;

        public MatchMode MatchMode => cboMatchMode.SelectedEnumValue<MatchMode>();
        public int EditDistance {
            // Convert.ToInt32 returns 0 for a null selection.
            get { return Convert.ToInt32(cboEditDistance.SelectedValue); }
            set { cboEditDistance.SelectedValue = value; }
        }

        public bool CaseSensitive {
            // IsChecked.Value throws InvalidOperationException if the check box is ever in the
            // null (indeterminate) state.
            get { return chkCaseSensitive.IsChecked.Value; }
            set { chkCaseSensitive.IsChecked = value; }
        }

        public NoMatchOption NoMatchOption {
            // Falls through to UseDefault whenever neither of the first two buttons is checked,
            // including when none is.
            get {
                if (rbValueNotFoundKeepOriginal.IsChecked.Value) {
                    return NoMatchOption.KeepOriginal;
                }
                else if (rbValueNotFoundMakeEmpty.IsChecked.Value) {
                    return NoMatchOption.MakeEmpty;
                }
                else {
                    return NoMatchOption.UseDefault;
                }
            }
            // All three buttons are written, so exactly one ends up checked for any of these three
            // values.
            set {
                rbValueNotFoundKeepOriginal.IsChecked = value == NoMatchOption.KeepOriginal;
                rbValueNotFoundMakeEmpty.IsChecked = value == NoMatchOption.MakeEmpty;
                rbValueNotFoundUseDefault.IsChecked = value == NoMatchOption.UseDefault;
            }
        }

        public TypifiedExpression DefaultValue {
            get { return ctlDefaultValue.TypifiedExpression; }
            set { ctlDefaultValue.TypifiedExpression = value; }
        }

        private void rbValueNotFoundOption_Checked(object sender, System.Windows.RoutedEventArgs e) {
            // Shared Checked handler for the radio buttons; only the KeepOriginal and MakeEmpty
            // buttons clear the value.
            if (HelperUtil.IsOneOf((RadioButton)sender, rbValueNotFoundKeepOriginal, rbValueNotFoundMakeEmpty)) {
                ctlDefaultValue.Value = string.Empty;          // Forget value when user selects a non-UseDefault option (KeepOriginal or Empty)
            }
        }

        private void ctlDefaultValue_ValueOrTypeChanged(object sender, EventArgs e) {
            // An empty value, such as the one written by rbValueNotFoundOption_Checked, leaves the
            // option unchanged. Setting UseDefault here checks the button that the Checked handler
            // above ignores, so the value is kept.
            if (!isRefreshing && !string.IsNullOrEmpty(ctlDefaultValue.Value)) {      // Explicit value, e.g. user changed type back from enum value and value is not null
                NoMatchOption = NoMatchOption.UseDefault;                 // This is no-match option that user is configuring, so it must be "use default"
            }
        }

        private void cboLookupTable_SelectionChanged(object sender, EventArgs e) {
            // A new table changes which lookup columns and warnings apply.
            ShowLookupColumns();
        }

        private void cboMatchMode_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The edit-distance panel is visible only in Fuzzy mode, matching the Fuzzy-only
            // handling in GetPropertyChangesOverride and Apply.
            WpfUtil.SetVisibility(MatchMode == MatchMode.Fuzzy, pnlEditDistance);
            Container?.Resize();                 // Avoid buggy scrollbar appearing when edtDistance is displayed
        }
    }
}
