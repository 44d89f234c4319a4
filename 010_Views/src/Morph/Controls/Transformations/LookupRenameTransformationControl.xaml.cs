/*
 * Edits a lookup-rename transformation. It holds the lookup table and the old and new column
 * names. ShowPropertiesOverride loads the table combo and then calls ShowLookupTableColumns. That
 * helper runs again whenever the table selection changes, and it refills the column combos from
 * the selected table's calculated output. GetPropertyChangesOverride and Apply both read the live
 * selections through the OldColumnName, NewColumnName and LookupTable properties, and compare them
 * with, or copy them onto, the transformation returned by GetAction. Validate checks each field in
 * form order and stops at the first failure.
 */
#pragma warning disable 1591

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for LookupRenameTransformationControl.xaml
    /// </summary>
    internal partial class LookupRenameTransformationControl
    {
        public LookupRenameTransformationControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The cast is done on every read and throws InvalidCastException if the action is not a
        /// LookupRenameTransformation.
        /// </summary>
        public Morph.CSContracts.Transformations.LookupRenameTransformation CastedTransformation => (Morph.CSContracts.Transformations.LookupRenameTransformation)this.GetAction();

        public override void ShowPropertiesOverride()
        {
            // Cleared first so that the messages below build up from nothing each time the
            // properties are shown.
            this.lblPrevalidation1.Value = null;

            // With only one table in the project there is nothing else to look up, unless a lookup
            // table name is already stored.
            if (this.GetProject().Tables.Count == 1
                && string.IsNullOrEmpty(this.CastedTransformation.LookupTableName))
            {
                this.lblPrevalidation1.Value = "No other table available.";
            }

            if (!this.GetAction().IsFirstInputCalculated)
            {
                // Appends rather than assigns, so both messages can show together; in C#,
                // concatenating onto a null string gives just this text.
                this.lblPrevalidation1.Value += "Preceding transformation not calculated.";
            }

            Morph.CSContracts.Util.WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblPrevalidation1.Value), this.lblPrevalidation1);

            // A stored name with no resolved table means the name was not found, so BeginNewTable
            // gets the name instead of a table object.
            if (!string.IsNullOrEmpty(this.CastedTransformation.LookupTableName) && this.CastedTransformation.LookupTable == null)
            {
                // Name could not be resolved
                this.cboLookupTable.BeginNewTable(this.GetProject().Tables, this.CastedTransformation.LookupTableName, this.CastedTransformation.Table, true, null);
            }
            else
            {
                // It's fine for the table to be null
                this.cboLookupTable.LoadTables(this.GetProject().Tables, this.CastedTransformation.LookupTable, this.CastedTransformation.Table, null);
            }

            // Must run after the table combo is loaded, because it reads the selected table from
            // the combo.
            this.ShowLookupTableColumns();
        }

        public override void SetInitialFocus()
        {
            this.cboLookupTable.SetFocus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (this.OldColumnName != this.CastedTransformation.OldColumnName)
            {
                // Each entry pairs the value stored on the transformation with the value currently
                // edited in the form.
                propertyChanges.Add("Old Column name", this.CastedTransformation.OldColumnName, this.OldColumnName);
            }
            
            if (this.NewColumnName != this.CastedTransformation.NewColumnName)
            {
                propertyChanges.Add("New Column name", this.CastedTransformation.NewColumnName, this.NewColumnName);
            }
            
            // Compares Table references, not names.
            if (this.LookupTable != this.CastedTransformation.LookupTable)
            {
                propertyChanges.Add("Lookup Table", this.CastedTransformation.LookupTable, this.LookupTable);
                if (this.LookupTable != null)
                {
                    propertyChanges.Add("Lookup Table", this.CastedTransformation.LookupTableName, this.LookupTable.Name);
                }
            }
        }

        public override void Apply()
        {
            this.CastedTransformation.OldColumnName = this.OldColumnName;
            this.CastedTransformation.NewColumnName = this.NewColumnName;
            // Only the Table object is assigned here; LookupTableName is not written directly by
            // this method.
            this.CastedTransformation.LookupTable = this.LookupTable;
        }

        public override bool Validate()
        {
            // Checks run in form order, so the first invalid field reports its error and the later
            // checks are skipped.
            if (!this.cboLookupTable.Validate("Lookup table", null))
            {
                return false;
            }

            if (!this.cboOldColumnName.ValidateSelection("Old column name", null))
            {
                return false;
            }

            if (!this.cboNewColumnName.ValidateSelection("New column name", null))
            {
                return false;
            }

            // Example: choosing the same column in both combos fails here, even though each
            // selection passed its own check above.
            if (this.OldColumnName == this.NewColumnName)
            {
                this.cboOldColumnName.Focus();
                MessageService.ShowError("The old and the new column may not have the same name.", null);
                return false;
            }

            // The table of the lookup has to come before.
            if (this.LookupTable != null)
            {
                if (!ValidationHelper.ValidateTableHasPreceded(this.GetAction(), this.LookupTable, this.cboLookupTable, "Lookup table"))
                {
                    return false;
                }
            }

            return true;
        }

        private void ShowLookupTableColumns()
        {
            // The column rows show when a table is selected or a name is stored, so an unresolved
            // name still displays the saved columns.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(
                this.LookupTable != null || !string.IsNullOrEmpty(this.CastedTransformation.LookupTableName),
                this.tbOldColumnName,
                this.cboOldColumnName,
                this.tbNewColumnName,
                this.cboNewColumnName);

            this.lblPrevalidation2.Value = null;

            // An unresolved stored name together with an empty table combo means no table could be
            // offered at all.
            if (!string.IsNullOrEmpty(this.CastedTransformation.LookupTableName) && this.CastedTransformation.LookupTable == null && this.cboLookupTable.GetItemCount() == 0)
            {
                this.lblPrevalidation2.Value = "No other table is available to look up values.";
            }
            else if (this.LookupTable != null && !Morph.CSContracts.MetaDataset.IsCalculated(this.LookupTable.Output))
            {
                this.lblPrevalidation2.Value = "Preceding transformation not calculated.";
            }

            Morph.CSContracts.Util.WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblPrevalidation2.Value), this.lblPrevalidation2);
            
            // Only a calculated output supplies field names; otherwise each combo lists just its
            // stored name, so that name stays selected.
            if (this.LookupTable != null && Morph.CSContracts.MetaDataset.IsCalculated(this.LookupTable.Output))
            {
                this.cboOldColumnName.Initialize(this.LookupTable.Output.Dataset.FieldNames, this.CastedTransformation.OldColumnName);
                this.cboNewColumnName.Initialize(this.LookupTable.Output.Dataset.FieldNames, this.CastedTransformation.NewColumnName);
            }
            else
            {
                this.cboOldColumnName.Initialize(new[] { this.CastedTransformation.OldColumnName }, this.CastedTransformation.OldColumnName);
                this.cboNewColumnName.Initialize(new[] { this.CastedTransformation.NewColumnName }, this.CastedTransformation.NewColumnName);
            }

            // Refreshes the script preview after any change to the table or column selections.
            this.GetContext().ShowScript();
        }

        private void cboLookupTable_SelectionChanged(object sender, System.EventArgs e)
        {
            this.ShowLookupTableColumns();
        }

        public string OldColumnName => this.cboOldColumnName.SelectedValue;

        public string NewColumnName => this.cboNewColumnName.SelectedValue;

        /// <summary>
        /// Read live from the combo each time; it is null when no table is selected.
        /// </summary>
        private Morph.CSContracts.Table LookupTable => this.cboLookupTable.GetSelectedTable();
    }
}
