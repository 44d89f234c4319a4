/*
 * Edits a KeepExistingTransformation by pairing a column of the action's input with a column of a
 * second, upstream table. ShowPropertiesOverride sets the warning text, fills the first column
 * picker, loads the table picker from the stored table or table name, and then builds the second
 * column picker. Changing the table re-runs ShowTable2Columns. GetPropertyChangesOverride,
 * Validate and Apply all read the pickers' current values, so they depend on the pickers having
 * been filled first.
 */
using System;
using System.Linq;
using System.Windows;
using Morph.DataDrivers;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for KeepExistingTransformationControl.xaml
    /// </summary>
    internal partial class KeepExistingTransformationControl : ActionEditorBase
    {
        public KeepExistingTransformationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every access casts the current action again; any other action type throws
        /// InvalidCastException.
        /// </summary>
        public KeepExistingTransformation CastedTransformation => (KeepExistingTransformation) GetAction();

        public override void ShowPropertiesOverride()
        {
            lblPrevalidation1.Text = null;
            // The first warning is set when there is only one table in the project and no second
            // table name is stored.
            if (GetProject().Tables.Count == 1 && string.IsNullOrEmpty(CastedTransformation.TableName2))
            {
                lblPrevalidation1.Text = "The input dataset must come from another action before you can add this transformation.";
            }
            if (!GetAction().IsFirstInputCalculated)
            {
                // The += keeps an earlier warning; when only this warning applies, the text starts
                // with a line break.
                lblPrevalidation1.Text += "\r\nThe values in Table2 will only be available after it has been calculated.";
            }
            // The warning label is shown only if some text was set above.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblPrevalidation1.Text), lblPrevalidation1);

            // GetInputValues gets the stored ColumnName1 to build the choices, and the same name
            // becomes the initial selection.
            cboColumnName1.Initialize(GetInputValues(CastedTransformation.ColumnName1), CastedTransformation.ColumnName1);

            // If a name is stored but Table2 has not resolved, BeginNewTable receives that name.
            // Otherwise LoadTables selects the stored Table2. The action's own Table is passed
            // either way.
            if (!string.IsNullOrEmpty(CastedTransformation.TableName2) && CastedTransformation.Table2 == null)
            {
                cboTable2.BeginNewTable(GetProject().Tables, CastedTransformation.TableName2, CastedTransformation.Table, true, null);
            }
            else
            {
                cboTable2.LoadTables(GetProject().Tables, CastedTransformation.Table2, CastedTransformation.Table, null);
            }

            // The column picker for Table2 is built only after the table picker is loaded, since
            // it reads that picker's selection.
            ShowTable2Columns();
        }

        public override void SetInitialFocus()
        {
            cboColumnName1.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Each changed value is recorded with its old then new value. Table2 is compared with
            // !=, and Table2Name is recorded only when Table2 changed and is not null.
            if (ColumnName1 != CastedTransformation.ColumnName1)
            {
                propertyChanges.Add("ColumnName1", CastedTransformation.ColumnName1, ColumnName1);
            }
            if (ColumnName2 != CastedTransformation.ColumnName2)
            {
                propertyChanges.Add("ColumnName2", CastedTransformation.ColumnName2, ColumnName2);
            }
            if (Table2 != CastedTransformation.Table2)
            {
                propertyChanges.Add("Table2", CastedTransformation.Table2, Table2);
                if (Table2 != null)
                {
                    propertyChanges.Add("Table2Name", CastedTransformation.TableName2, Table2.Name);
                }
            }
        }

        public override void Apply()
        {
            // Picker values are written to the action as they stand; Table2 is set before
            // ColumnName2.
            CastedTransformation.ColumnName1 = ColumnName1;
            CastedTransformation.Table2 = Table2;
            CastedTransformation.ColumnName2 = ColumnName2;
        }

        public override bool Validate()
        {
            // Validation stops at the first failing picker. The upstream check applies only when a
            // table is selected.
            if (!cboColumnName1.ValidateSelection("Please select a column name.", null))
            {
                return false;
            }
            if (!cboTable2.Validate("Please select a table name.", null))
            {
                return false;
            }
            if (!cboColumnName2.ValidateSelection("Please select a column name.", null))
            {
                return false;
            }
            if (Table2 != null && !ValidationHelper.CheckThatPreviousActionIsUpstream(GetAction(), Table2, cboTable2, "Table2"))
            {
                return false;
            }
            return true;
        }

        private void ShowTable2Columns()
        {
            // The input column picker is always shown; the second column picker appears once a
            // table is selected or a stored table name exists.
            WpfUtil.SetVisibility(true, tbColumnName1, cboColumnName1);
            WpfUtil.SetVisibility(Table2 != null || !string.IsNullOrEmpty(CastedTransformation.TableName2),
                                                                tbColumnName2, cboColumnName2);

            lblPrevalidation2.Text = null;
            // There is a missing-table message only if a name is stored, it has not resolved, and
            // the table picker is empty. Otherwise an uncalculated selected table gets the other
            // message, so at most one of them is set.
            if (!string.IsNullOrEmpty(CastedTransformation.TableName2) && CastedTransformation.Table2 == null && cboTable2.Count == 0)
            {
                lblPrevalidation2.Text = "You can't add this transformation because there is no other table with that name upstream.";
            }
            else if (Table2 != null && !Table2.Output.IsCalculated())
            {
                lblPrevalidation2.Text = "You can't add this transformation because the other table hasn't been calculated yet.";
            }
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblPrevalidation2.Text), lblPrevalidation2);

            // Field names come from Table2's output dataset only once it is calculated.
            if (Table2 != null && Table2.Output.IsCalculated())
            {
                cboColumnName2.Initialize(Table2.Output.Dataset.FieldNames, CastedTransformation.ColumnName2);
            }
            else
            {
                // In every other case the stored column name is the sole choice, so it stays
                // selected.
                cboColumnName2.Initialize(new [] { CastedTransformation.ColumnName2 }, CastedTransformation.ColumnName2);
            }

            // The caption prefers the selected table's name over the stored name; with neither,
            // the caption is left unchanged.
            if (Table2 != null)
            {
                tbColumnName2.Text = string.Format("Column (from {0}):", Table2.Name);
            }
            else if (!string.IsNullOrEmpty(CastedTransformation.TableName2))
            {
                tbColumnName2.Text = string.Format("Column (from {0}):", CastedTransformation.TableName2);
            }
            // The resize comes after all visibility changes, since they can alter the control's
            // size.
            GetContext().ResizeAndCenterWindow();
        }

        public string ColumnName1 => cboColumnName1.SelectedValue;

        public string ColumnName2 => cboColumnName2.SelectedValue;

        /// <summary>
        /// This is read live from the table picker, not from the stored action.
        /// </summary>
        private Table Table2 => cboTable2.GetSelectedTable();

        /// <summary>
        /// Every table change rebuilds the second column picker and its warning.
        /// </summary>
        private void cboTable2_SelectionChanged(object sender, EventArgs e)
        {
            ShowTable2Columns();
        }
    }
}
