/*
 * Provides the editor for a shift-column transformation, with its widgets holding the values being
 * edited. ShowPropertiesOverride loads the transformation's values into the widgets, and Validate
 * checks them, stopping at the first failure. GetPropertyChangesOverride compares the widgets with
 * the stored values, so it must run before Apply, which writes the widget values back; after Apply
 * the two sides match. The radio buttons decide whether the shift replaces the source column or
 * creates a new one, and the new-name box is shown only in create mode.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class ShiftColumnTransformationControl : ActionEditorBase
    {
        public ShiftColumnTransformationControl()
        {
            InitializeComponent();
        }

        public ShiftColumnTransformation CastedTransformation
        {
            // The cast runs on every access and throws if the action is of any other type.
            get { return (ShiftColumnTransformation)GetAction(); }
        }

        public override void ShowPropertiesOverride()
        {
            // The prevalidation label is shown only when the first input has not been calculated.
            WpfUtil.SetVisibility(!GetAction().IsFirstInputCalculated, lblPrevalidation);
            cboColumnName.Initialize(GetInputValues(CastedTransformation.ColumnName), CastedTransformation.ColumnName);
            this.UpDirection = CastedTransformation.UpDirection;
            // The control receives a clone rather than the stored object, so
            // GetPropertyChangesOverride has two values to compare with Equals.
            this.RowCount = CastedTransformation.RowCount.Clone();
            this.CreateNewColumn = CastedTransformation.CreateNewColumn;
            // In replace mode the name box keeps whatever text it already had.
            if (CastedTransformation.CreateNewColumn)
            {
                this.NewColumnName = CastedTransformation.NewColumnName;
            }
        }

        public override void SetInitialFocus()
        {
            cboColumnName.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (ColumnName != CastedTransformation.ColumnName)
            {
                propertyChanges.TryAdd("Column Name", CastedTransformation.ColumnName, ColumnName);
            }
            if (UpDirection != CastedTransformation.UpDirection)
            {
                propertyChanges.TryAdd("Direction", CastedTransformation.UpDirection, UpDirection);
            }
            if (!RowCount.Equals(CastedTransformation.RowCount))
            {
                propertyChanges.TryAdd("Rows to Leave", CastedTransformation.RowCount, RowCount);
            }
            if (CreateNewColumn != CastedTransformation.CreateNewColumn)
            {
                propertyChanges.TryAdd("Create", CastedTransformation.CreateNewColumn, CreateNewColumn);
            }
            // In replace mode a changed name is not reported, because Apply discards it.
            if (CreateNewColumn && NewColumnName != CastedTransformation.NewColumnName)
            {
                propertyChanges.TryAdd("New Column Name", CastedTransformation.NewColumnName, NewColumnName);
            }
        }

        public override void Apply()
        {
            CastedTransformation.ColumnName = ColumnName;
            CastedTransformation.UpDirection = UpDirection;
            CastedTransformation.RowCount = RowCount;
            CastedTransformation.CreateNewColumn = CreateNewColumn;
            if (CreateNewColumn)
            {
                CastedTransformation.NewColumnName = NewColumnName;
            }
            else
            {
                // Clearing the name means a transformation in replace mode keeps no leftover
                // new-column name.
                CastedTransformation.NewColumnName = string.Empty;
            }
        }

        public override bool Validate()
        {
            // The checks run in order, and Validate returns at the first one that fails.
            if (!cboColumnName.ValidateSelection("Column Name", null))
            {
                return false;
            }
            if (!numRowCount.BindAction("Rows to Leave", null))
            {
                return false;
            }
            // Only create mode checks the new name: it must not be blank, must be a valid column
            // name, and must not already be a column of the first input.
            if (CreateNewColumn)
            {
                if (!ValidationHelper.NoWhiteSpace(txtNewColumnName, "New Column Name", false, null))
                {
                    return false;
                }
                if (!ValidationHelper.EnforceColumnNameValidity(txtNewColumnName, "New Column Name"))
                {
                    return false;
                }
                if (!ValidationHelper.EnforceUniqueColumnName(txtNewColumnName,
                        GetAction().FirstInput,
                        this.NewColumnName,
                        "These input column names already exist: "))
                {
                    return false;
                }
            }
            return true;
        }

        public string ColumnName { get { return cboColumnName.SelectedValue; } }
        private bool UpDirection
        {
            // Index 0 means up and any other index means down, so index 1 gives false.
            get { return rsDirection.SelectedIndex == 0; }
            set { rsDirection.SelectedIndex = value ? 0 : 1; }
        }
        private TypifiedNumber RowCount
        {
            get { return numRowCount.TypifiedNumber; }
            set { numRowCount.TypifiedNumber = value; }
        }
        public bool CreateNewColumn
        {
            // Reading Value throws if IsChecked is null; the setter below never leaves it null.
            get { return rbCreate.IsChecked.Value; }
            set
            {
                // Both buttons are set, so they stay mutually exclusive whatever their grouping.
                rbCreate.IsChecked = value;
                rbReplace.IsChecked = !value;
            }
        }
        public string NewColumnName
        {
            // Trimming turns "  Sales " into "Sales", and that trimmed name is what gets compared
            // and applied.
            get { return txtNewColumnName.Text.Trim(); }
            set { txtNewColumnName.Text = value; }
        }

        private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a column named Amount changes the label to "Replace Amount".
            rbReplace.Content = "Replace " + cboColumnName.SelectedValue;
        }

        private void rbReplace_Checked(object sender, RoutedEventArgs e)
        {
            WpfUtil.SetVisibility(false, txtNewColumnName);
            // Hiding the box changes the editor's height, so the context is asked to resize it.
            GetContext().PerformSizeChange();
        }

        private void rbCreate_Checked(object sender, RoutedEventArgs e)
        {
            WpfUtil.SetVisibility(true, txtNewColumnName);
            GetContext().PerformSizeChange();
        }
    }
}
