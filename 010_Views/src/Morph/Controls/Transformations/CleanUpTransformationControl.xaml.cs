/*
 * Edits a clean-up transformation. ShowPropertiesOverride copies the action's settings into a
 * column combo, a set of checkboxes and a particular-values selector. GetPropertyChangesOverride
 * reports each control value that differs from the action as an old/new pair, and Apply writes the
 * values back. The checkboxes and the values selector depend on the chosen column, and the
 * selector is shown and loaded only while the remove-particular-values checkbox is checked, so
 * both are refreshed whenever the column or that checkbox changes. The ctlValues child keeps its
 * own edit state, which Apply commits, Revert restores and Dispose releases.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Morph.CSContracts;
using Morph.CSContracts.FileFormats;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.Controls.FileFormats;
using Morph.Controls.Transformations;
using Morph.FSContracts;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class CleanUpTransformationControl : ActionEditorBase
    {
        public CleanUpTransformationControl()
        {
            // InitializeComponent must run first because it creates ctlValues and every other
            // named control used in this class.
            InitializeComponent();

            ctlValues.UpdateWidthOfValueColumn(150);
        }

        /// <summary>
        /// Casts the action on every read, so an action of any other type throws
        /// InvalidCastException here.
        /// </summary>
        public CleanUpTransformation CastedTransformation => (CleanUpTransformation)GetAction();

        public override void ShowPropertiesOverride()
        {
            // The prevalidation label is visible only while the first input is not calculated.
            WpfUtil.SetVisibility(!GetAction().IsFirstInputCalculated, lblPrevalidation);

            // The handler is detached while the combo is filled, so selecting the stored column
            // does not run InitializeCellsSelector before the checkboxes below hold their stored
            // values; the two calls at the end of this method do that once instead.
            cboColumnName.SelectionChanged -= cboColumnName_SelectionChanged;
            cboColumnName.Initialize(GetInputValues(CastedTransformation.ColumnName), CastedTransformation.ColumnName);
            cboColumnName.SelectionChanged += cboColumnName_SelectionChanged;
            RemoveNumbers = CastedTransformation.RemoveNumbers;
            RemoveAllButNumbers = CastedTransformation.RemoveAllButNumbers;
            RemoveText = CastedTransformation.RemoveText;
            RemoveAllButText = CastedTransformation.RemoveAllButText;
            RemoveWhitespaceOnlyValues = CastedTransformation.RemoveWhitespaceOnly;
            RemoveErrors = CastedTransformation.RemoveErrors;
            // Setting this checkbox would otherwise raise Checked or Unchecked and reload the
            // values selector before RemoveSelectedParticularValues is restored.
            chkRemoveParticularValues.Checked -= chkRemoveParticularValues_CheckedUnchecked;
            chkRemoveParticularValues.Unchecked -= chkRemoveParticularValues_CheckedUnchecked;
            RemoveParticularValues = CastedTransformation.RemoveParticularValues;
            chkRemoveParticularValues.Checked += chkRemoveParticularValues_CheckedUnchecked;
            chkRemoveParticularValues.Unchecked += chkRemoveParticularValues_CheckedUnchecked;
            RemoveSelectedParticularValues = CastedTransformation.RemoveSelectedParticularValues;

            // These calls must follow all the assignments above, since both read ColumnName and
            // RemoveParticularValues from the controls.
            SetAvailabilityOfControls();
            InitializeCellsSelector();
        }

        public override void SetInitialFocus()
        {
            cboColumnName.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Each differing setting adds one change named after the action property, with the
            // stored value first and the edited value second; unchanged settings add nothing.
            if (ColumnName != CastedTransformation.ColumnName)
            { propertyChanges.AddPropertyChange(nameof(CastedTransformation.ColumnName), CastedTransformation.ColumnName, ColumnName); }

            if (RemoveNumbers != CastedTransformation.RemoveNumbers)
            { propertyChanges.AddPropertyChange(nameof(CastedTransformation.RemoveNumbers), CastedTransformation.RemoveNumbers, RemoveNumbers); }

            if (RemoveAllButNumbers != CastedTransformation.RemoveAllButNumbers)
            { propertyChanges.AddPropertyChange(nameof(CastedTransformation.RemoveAllButNumbers), CastedTransformation.RemoveAllButNumbers, RemoveAllButNumbers); }

            if (RemoveText != CastedTransformation.RemoveText)
            { propertyChanges.AddPropertyChange(nameof(CastedTransformation.RemoveText), CastedTransformation.RemoveText, RemoveText); }

            if (RemoveAllButText != CastedTransformation.RemoveAllButText)
            { propertyChanges.AddPropertyChange(nameof(CastedTransformation.RemoveAllButText), CastedTransformation.RemoveAllButText, RemoveAllButText); }

            if (RemoveWhitespaceOnlyValues != CastedTransformation.RemoveWhitespaceOnly)
            { propertyChanges.AddPropertyChange(nameof(CastedTransformation.RemoveWhitespaceOnly), CastedTransformation.RemoveWhitespaceOnly, RemoveWhitespaceOnlyValues); }

            if (RemoveErrors != CastedTransformation.RemoveErrors)
            { propertyChanges.AddPropertyChange(nameof(CastedTransformation.RemoveErrors), CastedTransformation.RemoveErrors, RemoveErrors); }

            if (RemoveParticularValues != CastedTransformation.RemoveParticularValues)
            { propertyChanges.AddPropertyChange(nameof(CastedTransformation.RemoveParticularValues), CastedTransformation.RemoveParticularValues, RemoveParticularValues); }

            if (RemoveSelectedParticularValues != CastedTransformation.RemoveSelectedParticularValues)
            { propertyChanges.AddPropertyChange(nameof(CastedTransformation.RemoveSelectedParticularValues), CastedTransformation.RemoveSelectedParticularValues, RemoveSelectedParticularValues); }

            // The values selector adds any changes to its own value set.
            ctlValues.AddPropertyChangesIfNeeded(propertyChanges);
        }

        public override void Apply()
        {
            CastedTransformation.ColumnName = ColumnName;
            CastedTransformation.RemoveNumbers = RemoveNumbers;
            CastedTransformation.RemoveAllButNumbers = RemoveAllButNumbers;
            CastedTransformation.RemoveText = RemoveText;
            CastedTransformation.RemoveAllButText = RemoveAllButText;
            CastedTransformation.RemoveWhitespaceOnly = RemoveWhitespaceOnlyValues;
            CastedTransformation.RemoveErrors = RemoveErrors;
            CastedTransformation.RemoveParticularValues = RemoveParticularValues;
            // With particular values on, ctlValues commits its edits and its values replace the
            // action's set; with them off, the selection mode resets to true and the set is
            // emptied.
            if (CastedTransformation.RemoveParticularValues)
            {
                CastedTransformation.RemoveSelectedParticularValues = RemoveSelectedParticularValues;
                ctlValues.ApplyChanges();
                CastedTransformation.Values = ctlValues.GetValues();
            }
            else
            {
                CastedTransformation.RemoveSelectedParticularValues = true;
                CastedTransformation.Values = new CellSet();
            }
        }

        public override bool Validate()
        {
            // Only the column selection is checked; no other setting is validated here.
            if (! cboColumnName.ValidateSelection(nameof(CastedTransformation.ColumnName), null)) { return false; }
            return true;
        }

        public override void Revert()
        {
            // Restores the values selector's own state; the other controls are not reset here.
            ctlValues.RestoreOriginalValues();
        }

        public override void Dispose()
        {
            // The child control is disposed before the base class.
            ctlValues.Dispose();
            base.Dispose();
        }

        private void SetAvailabilityOfControls()
        {
            // All seven checkboxes are enabled only when a column is selected; with a null or
            // empty ColumnName every one is disabled.
            bool available = ! string.IsNullOrEmpty(ColumnName);
            chkRemoveNumbers.IsEnabled = available;
            chkRemoveAllButNumbers.IsEnabled = available;
            chkRemoveText.IsEnabled = available;
            chkRemoveAllButText.IsEnabled = available;
            chkRemoveWhitespaceOnly.IsEnabled = available;
            chkRemoveErrors.IsEnabled = available;
            chkRemoveParticularValues.IsEnabled = available;
        }

        private void InitializeCellsSelector()
        {
            // The mode selector and ctlValues are visible only while RemoveParticularValues is
            // checked.
            WpfUtil.SetVisibility(RemoveParticularValues, rsRemoveSelectedParticularValues, ctlValues);

            // Loading needs a column name; if the action's table has no column with that key, the
            // selector gets ColumnFormat.String as the format.
            if (RemoveParticularValues && !string.IsNullOrEmpty(ColumnName))
            {
                var outputColumn = CastedTransformation.Table.Columns.FindByKey(ColumnName);

                ctlValues.Initialize(CastedTransformation.Values, CastedTransformation.FirstInput, ColumnName, outputColumn?.Format ?? ColumnFormat.String);
            }

            // The preview is refreshed on each call, whether or not the selector was loaded.
            GetContext().UpdatePreview();
        }

        #region events

        private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection returns early, so the checkboxes keep their previous enabled
            // state and the selector is not reloaded.
            if (string.IsNullOrEmpty(ColumnName)) { return; }
            SetAvailabilityOfControls();
            InitializeCellsSelector();
        }

        private void chkRemoveParticularValues_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Both checking and unchecking re-run the selector setup, which shows or hides it and
            // refreshes the preview.
            InitializeCellsSelector();
        }

        #endregion

        /// <summary>
        /// Reads the combo directly, so the other members see the current, unapplied column.
        /// </summary>
        public string ColumnName => cboColumnName.SelectedValue;

        /// <summary>
        /// Each flag reads IsChecked.Value, which throws InvalidOperationException whenever the
        /// checkbox's IsChecked is null.
        /// </summary>
        private bool RemoveNumbers { get => chkRemoveNumbers.IsChecked.Value; set => chkRemoveNumbers.IsChecked = value; }
        private bool RemoveAllButNumbers { get => chkRemoveAllButNumbers.IsChecked.Value; set => chkRemoveAllButNumbers.IsChecked = value; }
        private bool RemoveText { get => chkRemoveText.IsChecked.Value; set => chkRemoveText.IsChecked = value; }
        private bool RemoveAllButText { get => chkRemoveAllButText.IsChecked.Value; set => chkRemoveAllButText.IsChecked = value; }
        private bool RemoveWhitespaceOnlyValues { get => chkRemoveWhitespaceOnly.IsChecked.Value; set => chkRemoveWhitespaceOnly.IsChecked = value; }
        private bool RemoveErrors { get => chkRemoveErrors.IsChecked.Value; set => chkRemoveErrors.IsChecked = value; }
        private bool RemoveParticularValues { get => chkRemoveParticularValues.IsChecked.Value; set => chkRemoveParticularValues.IsChecked = value; }
        /// <summary>
        /// Index 0 of the selector means true and any other index means false; setting true selects
        /// 0 and setting false selects 1.
        /// </summary>
        private bool RemoveSelectedParticularValues { get => rsRemoveSelectedParticularValues.SelectedIndex == 0; set => rsRemoveSelectedParticularValues.SelectedIndex = value ? 0 : 1; }

    }
}
