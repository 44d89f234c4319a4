/*
 * Edits a lookup transformation. Its settings are the input column to match, the lookup table with
 * its match and return columns, a create-or-replace mode, what to do when no match is found, and a
 * default value expression. ShowPropertiesOverride loads the column and table combos, then
 * ShowLookupColumns, which ends by calling ShowTableAndColumnNames, and only after that the mode,
 * no-match option and default value. Selection changes in the table and lookup-column combos rerun
 * those helpers, so visibility and labels follow the current choice. The no-match radio buttons
 * and the default-value control feed each other, and Apply and GetPropertyChangesOverride read the
 * same control-backed properties.
 */
#pragma warning disable 1591

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for LookupTransformationControl.xaml
    /// </summary>
    internal partial class LookupTransformationControl
    {
        public LookupTransformationControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The cast is done on every read and throws InvalidCastException if the action is not a
        /// LookupTransformation.
        /// </summary>
        public Morph.CSContracts.Transformations.LookupTransformation CastedTransformation => (Morph.CSContracts.Transformations.LookupTransformation)this.GetAction();

        public override void ShowPropertiesOverride()
        {
            this.lblPrevalidation1.Value = null;

            // With only one table there is nothing else to look up, unless a lookup table name is
            // already stored.
            if (this.GetProject().Tables.Count == 1
                && string.IsNullOrEmpty(this.CastedTransformation.LookupTableName))
            {
                this.lblPrevalidation1.Value = "No other table available.";
            }

            if (!this.GetAction().IsFirstInputCalculated)
            {
                // Appends to any earlier message; concatenating onto null gives just this text.
                this.lblPrevalidation1.Value += "Preceding transformation not calculated.";
            }

            Morph.CSContracts.Util.WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblPrevalidation1.Value), this.lblPrevalidation1);

            // The column combo is filled from GetInputValues for the stored column name, and that
            // name is preselected.
            this.cboColumnName.Initialize(this.GetInputValues(this.CastedTransformation.ColumnName), this.CastedTransformation.ColumnName);

            // A stored name with no resolved table means the name could not be found, so
            // BeginNewTable receives the name instead of a table.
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

            this.ShowLookupColumns();

            // Mode and option are set after ShowLookupColumns. The ctlDefaultValue assignment
            // below may raise ValueOrTypeChanged, which is ignored while loading so that the
            // option just loaded from the transformation is kept.
            this.CreateNewColumn = this.CastedTransformation.CreateNewColumn;
            this.ValueNotFoundOption = this.CastedTransformation.ValueNotFoundOption;

            if (this.GetAction().IsFirstInputCalculated)
            {
                // Suggestions are offered only when the first input is calculated, since they come
                // from that input's dataset field names.
                this.ctlDefaultValue.SetSuggestions(this.GetAction().FirstInput.Dataset.FieldNames);
            }

            this.DefaultValue = this.CastedTransformation.DefaultValue.Clone();
        }

        public override void SetInitialFocus()
        {
            this.cboColumnName.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (this.ColumnName != this.CastedTransformation.ColumnName)
            {
                propertyChanges.Add("Column name", this.CastedTransformation.ColumnName, this.ColumnName);
            }

            if (this.LookupTable != this.CastedTransformation.LookupTable)
            {
                // Compares Table references rather than names.
                propertyChanges.Add("Lookup Table", this.CastedTransformation.LookupTable, this.LookupTable);
                if (this.LookupTable != null)
                {
                    propertyChanges.Add("Lookup Table", this.CastedTransformation.LookupTableName, this.LookupTable.Name);
                }
            }

            if (this.LookupColumnName != this.CastedTransformation.LookupColumnName)
            {
                propertyChanges.Add("Lookup column name", this.CastedTransformation.LookupColumnName, this.LookupColumnName);
            }

            if (this.ReturnColumnName != this.CastedTransformation.ReturnColumnName)
            {
                propertyChanges.Add("Return column name", this.CastedTransformation.ReturnColumnName, this.ReturnColumnName);
            }

            if (this.CreateNewColumn != this.CastedTransformation.CreateNewColumn)
            {
                propertyChanges.Add("Create new column", this.CastedTransformation.CreateNewColumn, this.CreateNewColumn);
            }

            if (this.ValueNotFoundOption != this.CastedTransformation.ValueNotFoundOption)
            {
                propertyChanges.Add("If not found", this.CastedTransformation.ValueNotFoundOption, this.ValueNotFoundOption);
            }

            // Equals is used because DefaultValue is an object; calling it on the control's
            // expression throws if that expression is null.
            if (!this.DefaultValue.Equals(this.CastedTransformation.DefaultValue))
            {
                propertyChanges.Add("Default value", this.CastedTransformation.DefaultValue, this.DefaultValue);
            }
        }

        public override void Apply()
        {
            this.CastedTransformation.ColumnName = this.ColumnName;
            this.CastedTransformation.LookupTable = this.LookupTable;
            this.CastedTransformation.LookupColumnName = this.LookupColumnName;
            this.CastedTransformation.ReturnColumnName = this.ReturnColumnName;
            this.CastedTransformation.CreateNewColumn = this.CreateNewColumn;
            this.CastedTransformation.ValueNotFoundOption = this.ValueNotFoundOption;
            // The Table object is assigned, not its name, matching the reference comparison in
            // GetPropertyChangesOverride.
            this.CastedTransformation.DefaultValue = this.DefaultValue;
        }

        public override bool Validate()
        {
            // Checks run in form order and stop at the first failure, so only one error is shown
            // per attempt.
            if (!this.cboColumnName.ValidateSelection("Column name", null))
            {
                return false;
            }

            if (!this.cboLookupTable.Validate("Lookup table", null))
            {
                return false;
            }

            if (!this.cboLookupColumnName.ValidateSelection("Lookup column name", null))
            {
                return false;
            }

            if (!this.cboReturnColumnName.ValidateSelection("Return column name", null))
            {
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

            // The default expression is checked only for UseDefault; with KeepOriginal or
            // MakeEmpty its text is not validated.
            if (this.ValueNotFoundOption == Morph.CSContracts.NoMatchOption.UseDefault)
            {
                if (!this.ctlDefaultValue.IsValidExpression("Default value"))
                {
                    return false;
                }
            }

            return true;
        }

        private void ShowLookupColumns()
        {
            // The match section shows when a table is selected or a name is stored, so an
            // unresolved name still shows the saved columns.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(
                this.LookupTable != null || !string.IsNullOrEmpty(this.CastedTransformation.LookupTableName),
                this.tbMatch,
                this.gridMatch);

            this.lblPrevalidation2.Value = null;

            // An unresolved stored name together with an empty table combo means no table could be
            // offered.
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
                this.cboLookupColumnName.Initialize(this.LookupTable.Output.Dataset.FieldNames, this.CastedTransformation.LookupColumnName);
                this.cboReturnColumnName.Initialize(this.LookupTable.Output.Dataset.FieldNames, this.CastedTransformation.ReturnColumnName);
            }
            else
            {
                this.cboLookupColumnName.Initialize(new[] { this.CastedTransformation.LookupColumnName }, this.CastedTransformation.LookupColumnName);
                this.cboReturnColumnName.Initialize(new[] { this.CastedTransformation.ReturnColumnName }, this.CastedTransformation.ReturnColumnName);
            }

            // Chained here so that the return, mode and no-match sections update whenever the
            // lookup columns are refilled.
            this.ShowTableAndColumnNames();
        }

        private void ShowTableAndColumnNames()
        {
            // These controls appear only when both the input column and the lookup column have a
            // value; for example, a chosen column with no lookup column keeps them hidden.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(
                !string.IsNullOrEmpty(this.ColumnName) && !string.IsNullOrEmpty(this.LookupColumnName),
                this.gridReturn,
                this.tbMode,
                this.rbModeCreate,
                this.rbModeReplace,
                this.tbValueNotFoundOption,
                this.rbValueNotFoundKeepOriginal,
                this.rbValueNotFoundMakeEmpty,
                this.dockValueNotFoundUseDefault);

            // Prefers the selected table's name and falls back to the stored name; with neither,
            // an empty string is formatted.
            var lookupTableName = string.Empty;
            if (this.LookupTable != null)
            {
                lookupTableName = this.LookupTable.Name;
            }
            else if (!string.IsNullOrEmpty(this.CastedTransformation.LookupTableName))
            {
                lookupTableName = this.CastedTransformation.LookupTableName;
            }

            this.tbLookupTableName.Text = Morph.CSContracts.Util.ContractsUtil.TableName(lookupTableName);
            // The replace option's label carries the current input column name, formatted by
            // ContractsUtil.ColumnName.
            this.rbModeReplace.Content = "Replace \"" + Morph.CSContracts.Util.ContractsUtil.ColumnName(this.ColumnName);

            this.GetContext().ShowScript();
        }

        private void rbValueNotFoundOption_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only keep-original and make-empty clear the default; checking use-default leaves the
            // value. If clearing raises ValueOrTypeChanged, the handler below ignores it because
            // the value is empty.
            if (Morph.CSContracts.Util.HelperUtil.IsOneOf(sender, this.rbValueNotFoundKeepOriginal, this.rbValueNotFoundMakeEmpty))
            {
                this.ctlDefaultValue.Value = string.Empty;
            }
        }

        private void ctlDefaultValue_ValueOrTypeChanged(object sender, System.EventArgs e)
        {
            // Behave as if the user selected "Use default value."
            if (!this.isRefreshing && !string.IsNullOrEmpty(this.ctlDefaultValue.Value))
            {
                this.ValueNotFoundOption = Morph.CSContracts.NoMatchOption.UseDefault;
            }
        }

        private void cboLookupTable_SelectionChanged(object sender, System.EventArgs e)
        {
            this.ShowLookupColumns();
        }

        /// <summary>
        /// Updates the mode section's visibility, which depends on the lookup column having a
        /// value.
        /// </summary>
        private void cboLookupColumnName_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.ShowTableAndColumnNames();
        }

        public string ColumnName => this.cboColumnName.SelectedValue;

        private Morph.CSContracts.Table LookupTable => this.cboLookupTable.GetSelectedTable();

        public string LookupColumnName => this.cboLookupColumnName.SelectedValue;

        public string ReturnColumnName => this.cboReturnColumnName.SelectedValue;

        /// <summary>
        /// The getter reads only rbModeCreate; IsChecked is a nullable bool, so .Value throws if it
        /// is null. The setter sets both buttons, so exactly one is checked after assignment.
        /// </summary>
        public bool CreateNewColumn
        {
            get
            {
                return this.rbModeCreate.IsChecked.Value;
            }
            
            set
            {
                this.rbModeCreate.IsChecked = value;
                this.rbModeReplace.IsChecked = !value;
            }
        }

        /// <summary>
        /// Any state where neither of the first two buttons is checked reads as UseDefault,
        /// including when no button is checked.
        /// </summary>
        public Morph.CSContracts.NoMatchOption ValueNotFoundOption
        {
            get
            {
                if (this.rbValueNotFoundKeepOriginal.IsChecked.Value)
                {
                    return Morph.CSContracts.NoMatchOption.KeepOriginal;
                }
                else if (this.rbValueNotFoundMakeEmpty.IsChecked.Value)
                {
                    return Morph.CSContracts.NoMatchOption.MakeEmpty;
                }
                else
                {
                    return Morph.CSContracts.NoMatchOption.UseDefault;
                }
            }
            
            // Each button is set from its own comparison, so an enum value other than these three
            // leaves all of them unchecked, and the getter then reports UseDefault.
            set
            {
                this.rbValueNotFoundKeepOriginal.IsChecked = value == Morph.CSContracts.NoMatchOption.KeepOriginal;
                this.rbValueNotFoundMakeEmpty.IsChecked = value == Morph.CSContracts.NoMatchOption.MakeEmpty;
                this.rbValueNotFoundUseDefault.IsChecked = value == Morph.CSContracts.NoMatchOption.UseDefault;
            }
        }

        /// <summary>
        /// Passes straight through to the control's TypifiedExpression, in both directions.
        /// </summary>
        public Morph.CSContracts.TypifiedExpression DefaultValue
        {
            get
            {
                return this.ctlDefaultValue.TypifiedExpression;
            }
            
            set
            {
                this.ctlDefaultValue.TypifiedExpression = value;
            }
        }
    }
}
