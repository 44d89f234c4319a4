/*
 * Edits a Peek action, which reads one value from a second table: which table, which of its
 * columns, and either its last row or a given row number. ShowPropertiesOverride loads the
 * action's saved values into the controls and shows warnings. GetPropertyChangesOverride reports
 * each control value that differs from the action, Validate checks the selections, and Apply
 * writes the values back. Choosing a table re-runs ShowTable2Columns, which refills the column
 * list and updates the warnings. All editor state lives in the controls and is read through the
 * private properties near the end.
 */
namespace Morph.Controls.Transformations
{
    using System.Windows;

    using Morph.Engine;

    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Util;

    using Views;

    /// <summary>
    /// Interaction logic for PeekActionControl.xaml
    /// </summary>
    internal partial class PeekActionControl : ActionEditorBase
    {
        public PeekActionControl()
        {
            InitializeComponent();
        }

        public PeekAction CastedTransformation
        {
            get { return (PeekAction)this.Action; }
        }

        public override void ShowPropertiesOverride()
        {
            // Cleared first because the second warning is appended with +=, so an old message
            // would otherwise carry over. For example, with one table and an uncalculated input,
            // both sentences appear, separated by a carriage return.
            this.lblPrevalidation1.Content = null;
            // The warning applies when the module has exactly one table and no second table name
            // has been saved, so there is no other table to peek into.
            if (this.GetModule().Tables.Count == 1 && string.IsNullOrEmpty(this.CastedTransformation.TableName2))
            {
                this.lblPrevalidation1.Content = "There is only one table. Morph will not be able to run this transformation unless there are earlier commands that change the table structure. The first command that reads from the table cannot be 'Peek'.";
            }

            if (!this.Action.IsFirstInputCalculated)
            {
                this.lblPrevalidation1.Content += "\rThis command will not work while in Design Mode. Press F5 to calculate the source tables.";
            }

            // The label is shown only if at least one of the two messages was set above.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty((string)this.lblPrevalidation1.Content), lblPrevalidation1);

            // A saved name whose table object is not resolved is loaded into the combo box by
            // name, with the extra true flag. Otherwise the combo box is loaded with the table
            // object. The action's own Table is passed in both cases.
            if (!string.IsNullOrEmpty(this.CastedTransformation.TableName2) && this.CastedTransformation.Table2 == null)
            {
                this.cboTable2.LoadTables(this.GetModule().Tables, this.CastedTransformation.TableName2, this.CastedTransformation.Table, true, null);
            }
            else
            {
                this.cboTable2.LoadTables(this.GetModule().Tables, this.CastedTransformation.Table2, this.CastedTransformation.Table, null);
            }
            // Runs after the combo box is loaded, because the column list and its visibility
            // depend on the selected table.
            this.ShowTable2Columns();

            this.UseLastRow = this.CastedTransformation.UseLastRow;
            // The number box gets a clone, and GetPropertyChangesOverride later compares it with
            // the action's value using Equals.
            this.RowNumber = this.CastedTransformation.RowNumber.Clone();
        }

        public override void SetInitialFocus()
        {
            this.cboTable2.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // TableName2 is only recorded when a table is selected. Clearing the selection records
            // just the Table2 change.
            if (this.Table2 != this.CastedTransformation.Table2)
            {
                propertyChanges.Add("Table2", this.CastedTransformation.Table2, this.Table2);
                if (this.Table2 != null)
                {
                    // Update pipe string as well so that references to the table are updated.
                    propertyChanges.Add("TableName2", this.CastedTransformation.TableName2, this.Table2.Name);
                }
            }

            if (this.ColumnName2 != this.CastedTransformation.ColumnName2)
            {
                propertyChanges.Add("ColumnName2", this.CastedTransformation.ColumnName2, this.ColumnName2);
            }
            if (this.UseLastRow != this.CastedTransformation.UseLastRow)
            {
                propertyChanges.Add("UseLastRow", this.CastedTransformation.UseLastRow, this.UseLastRow);
            }
            // Equals is used because RowNumber is an object whose value, not its reference, is
            // what matters.
            if (!this.RowNumber.Equals(this.CastedTransformation.RowNumber))
            {
                propertyChanges.Add("RowNumber", this.CastedTransformation.RowNumber, this.RowNumber);
            }
        }

        public override void Apply()
        {
            this.CastedTransformation.Table2 = this.Table2;
            this.CastedTransformation.ColumnName2 = this.ColumnName2;
            this.CastedTransformation.UseLastRow = this.UseLastRow;
            // With the last-row option, the stored row number is reset to 1 whatever was typed.
            // For example, typing 5 and then choosing last row stores UseLastRow true and
            // RowNumber 1.
            if (!this.UseLastRow)
            {
                this.CastedTransformation.RowNumber = this.RowNumber;
            }
            else
            {
                this.CastedTransformation.RowNumber = new TypifiedNumber(1);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. Table existence is checked only when
        /// a table object is selected, and the row number only when the row-number option is
        /// chosen.
        /// </summary>
        public override bool Validate()
        {
            if (!this.cboTable2.EnsureSelected("Please select a table.", null))
            {
                return false;
            }
            if (!this.cboColumnName2.ValidateSelection("Please select a column.", null))
            {
                return false;
            }
            if (this.Table2 != null && !ValidationHelper.ValidateTableExists(this.Action, this.Table2, this.cboTable2, "The table does not exist."))
            {
                return false;
            }
            if (!this.UseLastRow && !this.numRowNumber.Validate("Please enter a row number", null))
            {
                return false;
            }
            return true;
        }

        private void ShowTable2Columns()
        {
            // The column, source and row-number controls appear once a table is selected or a
            // table name has been saved.
            WpfUtil.SetVisibility(null != this.Table2 || !string.IsNullOrEmpty(this.CastedTransformation.TableName2), tbColumnName2, cboColumnName2, tbFrom, pnlRowNumber, rbUseLastRow);

            this.lblPrevalidation2.Content = null;
            // "Cannot be found" needs a saved name, an unresolved table and an empty combo box.
            // Otherwise a selected table whose output is not yet calculated gets the F5 hint.
            if (!string.IsNullOrEmpty(this.CastedTransformation.TableName2) && this.CastedTransformation.Table2 == null && this.cboTable2.HasNoItems())
            {
                this.lblPrevalidation2.Content = "The Table cannot be found.";
            }
            else if (this.Table2 != null && !this.Table2.Output.IsCalculated())
            {
                this.lblPrevalidation2.Content = "First Press F5 to calculate all columns";
            }
            
            WpfUtil.SetVisibility(!string.IsNullOrEmpty((string)this.lblPrevalidation2.Content), lblPrevalidation2);
            
            // Real field names are offered only from calculated output. Otherwise the list holds
            // just the saved column name, so the existing choice stays selectable.
            if (null != this.Table2 && this.Table2.Output.IsCalculated())
            {
                this.cboColumnName2.Initialize(this.Table2.Output.Dataset.FieldNames, this.CastedTransformation.ColumnName2);
            }
            else
            {
                this.cboColumnName2.Initialize(new[] { this.CastedTransformation.ColumnName2 }, this.CastedTransformation.ColumnName2);
            }

            // Visibility may have changed above, so the hosting container is asked to resize if
            // there is one.
            Container?.Resize();
        }

        public string ColumnName2
        {
            get { return this.cboColumnName2.SelectedValue; }
        }

        private Table Table2
        {
            get { return this.cboTable2.GetSelectedTable(); }
        }

        private TypifiedNumber RowNumber
        {
            get { return this.numRowNumber.TypifiedNumber; }
            set { this.numRowNumber.TypifiedNumber = value; }
        }

        private bool UseLastRow
        {
            get { return (bool)this.rbUseLastRow.IsChecked; }
            // Both radio buttons are set explicitly so exactly one of them matches the value.
            set
            {
                this.rbUseLastRow.IsChecked = value;
                this.rbRowNumber.IsChecked = !value;
            }
        }

        private void cboTable2_SelectionChanged(object sender, System.EventArgs e)
        {
            this.ShowTable2Columns();
        }

        /// <summary>
        /// The number box is editable only while the row-number option is checked. The last-row
        /// handler below disables it.
        /// </summary>
        private void rbRowNumber_Checked(object sender, RoutedEventArgs e)
        {
            this.numRowNumber.IsEnabled = true;
        }

        private void rbUseLastRow_Checked(object sender, RoutedEventArgs e)
        {
            this.numRowNumber.IsEnabled = false;
        }
    }
}
