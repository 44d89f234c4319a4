/*
 * Edits a StatusAction through a WPF form with three radio buttons for three modes: fixed text, an
 * expression, or a cell value given by column name and row number. ShowPropertiesOverride loads
 * the action into the controls, Validate checks only the inputs of the chosen mode,
 * GetPropertyChangesOverride records the differences and Apply writes the values back. The mode is
 * not kept in a field; the Mode property reads it from the radio buttons on each call. The
 * radio-button handler reruns SetVisibilityOfControls so only the chosen mode's inputs are shown.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class StatusActionControl : ActionEditorBase
    {
        public StatusActionControl()
        {
            InitializeComponent();

            // The expression editor exists only after InitializeComponent, so its scope is set
            // here.
            ctlExpression.Context = ExportScope.ParametersOnly;
        }

        public Morph.CSContracts.Actions.StatusAction CastedTransformation
        {
            get
            {
                // The cast throws InvalidCastException if Action is not a StatusAction; every
                // member here relies on it.
                return (Morph.CSContracts.Actions.StatusAction)Action;
            }
        }

        public override void ShowPropertiesOverride()
        {
            Mode = CastedTransformation.Mode;
            Text = CastedTransformation.Text;
            Expression = CastedTransformation.Expression;
            cboColumnName.Initialize(GetKnownColumns(CastedTransformation.ColumnName), CastedTransformation.ColumnName);
            // Clone gives the row control its own TypifiedNumber rather than the action's
            // instance.
            RowNumber = CastedTransformation.RowNumber.Clone();

            // Called directly so visibility matches the loaded mode even if setting Mode raised no
            // Checked event.
            SetVisibilityOfControls();
        }

        public override void SetInitialFocus()
        {
            rbModeText.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // A mode change is recorded first; then only the new mode's fields are compared. A
            // switch from Text to Expression records Mode and Expression, not the unused Text.
            if (Mode != CastedTransformation.Mode)
                propertyChanges.Add(nameof(CastedTransformation.Mode), CastedTransformation.Mode, Mode);
            if (Mode == StatusMode.Text)
            {
                if (Text != CastedTransformation.Text)
                    propertyChanges.Add(nameof(CastedTransformation.Text), CastedTransformation.Text, Text);
            }
            else if (Mode == StatusMode.Expression)
            {
                if (Expression != CastedTransformation.Expression)
                    propertyChanges.Add(nameof(CastedTransformation.Expression), CastedTransformation.Expression, Expression);
            }
            else if (Mode == StatusMode.CellValue)
            {
                if (ColumnName != CastedTransformation.ColumnName)
                    propertyChanges.Add(nameof(CastedTransformation.ColumnName), CastedTransformation.ColumnName, ColumnName);
                // Compared with Equals rather than the != operator used for the strings above.
                if (!RowNumber.Equals(CastedTransformation.RowNumber))
                    propertyChanges.Add(nameof(CastedTransformation.RowNumber), CastedTransformation.RowNumber, RowNumber);
            }
        }

        public override void Apply()
        {
            CastedTransformation.Mode = Mode;
            if (Mode == StatusMode.Text)
            {
                CastedTransformation.Text = Text;
            }
            else if (Mode == StatusMode.Expression)
            {
                CastedTransformation.Expression = Expression;
            }
            else
            {
                // Reached for any mode other than Text and Expression, while
                // GetPropertyChangesOverride and Validate test CellValue explicitly.
                CastedTransformation.ColumnName = ColumnName;
                CastedTransformation.RowNumber = RowNumber;
            }
        }

        public override bool Validate()
        {
            // Returns false at the first failing check; inputs of hidden modes are never
            // validated.
            if (Mode == StatusMode.Text)
            {
                if (!ValidationHelper.ValidateTextBox(txtText, nameof(CastedTransformation.Text), false, null, false))
                    return false;
            }
            else if (Mode == StatusMode.Expression)
            {
                if (!ctlExpression.ValidateNotEmpty(nameof(CastedTransformation.Expression), false))
                    return false;
            }
            else if (Mode == StatusMode.CellValue)
            {
                if (!cboColumnName.ValidateSelection(nameof(CastedTransformation.ColumnName), null))
                    return false;
                if (!numRowNumber.Validate(nameof(CastedTransformation.RowNumber), null))
                    return false;
            }
            return true;
        }

        public void SetVisibilityOfControls()
        {
            WpfUtil.SetVisibility(Mode == StatusMode.Text, txtText);
            WpfUtil.SetVisibility(Mode == StatusMode.Expression, ctlExpression);
            WpfUtil.SetVisibility(Mode == StatusMode.CellValue, tbColumnName, cboColumnName, tbRowNumber, numRowNumber);

            // The prevalidation label shows only in cell-value mode when the action's
            // IsFirstInputCalculated is false.
            WpfUtil.SetVisibility(Mode == StatusMode.CellValue && !CastedTransformation.IsFirstInputCalculated, lblPrevalidation);

            // Container may be null; otherwise it is resized to fit the inputs just shown or
            // hidden.
            Container?.Resize();
        }



        #region Event handlers

        void rbMode_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibilityOfControls();
        }

        #endregion


        #region Public properties for my controls

        StatusMode Mode
        {
            get
            {
                // IsChecked is a nullable bool, so Value throws InvalidOperationException if it is
                // null. When neither of the first two buttons is checked, the result falls back to
                // CellValue.
                if (rbModeText.IsChecked.Value)
                    return StatusMode.Text;
                else if (rbModeExpression.IsChecked.Value)
                    return StatusMode.Expression;

                return StatusMode.CellValue;
            }
            set
            {
                if (value == StatusMode.Text)
                    rbModeText.IsChecked = true;
                else if (value == StatusMode.Expression)
                    rbModeExpression.IsChecked = true;
                else
                    rbModeCellValue.IsChecked = true;
            }
        }

        public string Text
        {
            get { return txtText.Text; }
            set { txtText.Text = value; }
        }

        public string Expression
        {
            get { return ctlExpression.Text; }
            set { ctlExpression.Text = value; }
        }

        string ColumnName
        {
            // Read-only; the combo box gets its value through Initialize in
            // ShowPropertiesOverride.
            get { return cboColumnName.SelectedValue; }
        }

        TypifiedNumber RowNumber
        {
            get { return numRowNumber.TypifiedNumber; }
            set { numRowNumber.TypifiedNumber = value; }
        }

        #endregion
    }
}
