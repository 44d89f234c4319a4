/*
 * Edits an interval merge transformation. The user picks a second table, a match column from the
 * first input, lower and upper boundary columns from the second table's output, optional direct
 * column pairs to match on, and the columns to take over. ShowPropertiesOverride loads the
 * controls from the transformation and fills the column area through ShowColumnsAndMatches, which
 * also runs whenever the second-table selection changes. GetPropertyChangesOverride compares the
 * controls with the transformation to build a change list. Validate stops at the first failing
 * check, and Apply writes the control values back to the transformation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;

using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Morph.Controls.Transformations
{
    internal partial class IntervalMergeTransformationControl : Views.ActionEditorBase
    {
        public IntervalMergeTransformationControl()
        {
            this.InitializeComponent();
        }


        public IntervalMergeTransformation CastedTransformation
        {
            get
            {
                return ((IntervalMergeTransformation)this.GetAction());
            }
        }


        public override void ShowPropertiesOverride()
        {
            // The label is cleared first, so messages left from an earlier display are not kept.
            this.lblPrevalidation1.Text = null;

            // True when the project has exactly one table and no second table has been named, so
            // there is nothing to merge with.
            bool singleTableOfTransformation = this.GetProject().Tables.Count == 1
                && String.IsNullOrEmpty(this.CastedTransformation.SecondTableName);

            if (singleTableOfTransformation)
            {
                this.lblPrevalidation1.Text = "The transformation first needs a second table.";
            }
            
            if (!this.GetAction().IsFirstInputCalculated)
            {
                this.lblPrevalidation1.Text += Environment.NewLine + "First input (previous transformation) has not yet been calculated.";
            }
            
            // The warning label is visible only when at least one message was written.
            WpfUtil.SetVisibility(!String.IsNullOrEmpty(this.lblPrevalidation1.Text), lblPrevalidation1);

            // The handler is detached while the combo is filled, so loading it here does not also
            // run ShowColumnsAndMatches. It is reattached once loading ends.
            this.cboSecondTable.SelectionChanged -= new System.EventHandler(this.cboSecondTable_SelectionChanged);
            // A stored name with no resolved table starts the combo from that name instead of
            // selecting a table from the project list.
            if (!String.IsNullOrEmpty(this.CastedTransformation.SecondTableName) && this.CastedTransformation.SecondTable == null)
            {
                this.cboSecondTable.BeginNewTable(this.GetProject().Tables, this.CastedTransformation.SecondTableName, this.CastedTransformation.Table, true, null);
            }
            else
            {
                this.cboSecondTable.LoadTables(this.GetProject().Tables, this.CastedTransformation.SecondTable, this.CastedTransformation.Table, null);
            }
            this.cboSecondTable.SelectionChanged += new System.EventHandler(this.cboSecondTable_SelectionChanged);
            
            // With no stored name and nothing selected, every column-related control stays hidden.
            if (String.IsNullOrEmpty(this.CastedTransformation.SecondTableName) && this.SecondTable == null)
            {
                WpfUtil.SetVisibility(false, this.grdColumnNames, this.chkAddDirectMatchingConditions, this.ctlMatchingColumns, this.tbColumns, this.ctlColumns);
            }
            else
            {
                this.ShowColumnsAndMatches();
            }
        }


        public override void SetInitialFocus()
        {
            this.cboSecondTable.Focus();
        }


        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Tables are compared by reference. The name change is recorded only when a table is
            // selected, so clearing the selection logs only SecondTable.
            if (this.SecondTable != this.CastedTransformation.SecondTable)
            {
                propertyChanges.Add("SecondTable", this.CastedTransformation.SecondTable, this.SecondTable);
                if (this.SecondTable != null)
                {
                    propertyChanges.Add("SecondTableName", this.CastedTransformation.SecondTableName, this.SecondTable.Name);
                }
            }

            if (this.MatchColumnName != this.CastedTransformation.MatchColumnName)
            {
                propertyChanges.Add("MatchColumnName", this.CastedTransformation.MatchColumnName, this.MatchColumnName);
            }

            if (this.LowerBoundaryColumnName != this.CastedTransformation.LowerBoundaryColumnName)
            {
                propertyChanges.Add("LowerBoundaryColumnName", this.CastedTransformation.LowerBoundaryColumnName, this.LowerBoundaryColumnName);
            }

            if (this.UpperBoundaryColumnName != this.CastedTransformation.UpperBoundaryColumnName)
            {
                propertyChanges.Add("UpperBoundaryColumnName", this.CastedTransformation.UpperBoundaryColumnName, this.UpperBoundaryColumnName);
            }

            if (this.AddDirectMatchingConditions != this.CastedTransformation.AddDirectMatchingConditions)
            {
                propertyChanges.Add("AddDirectMatchingConditions", this.CastedTransformation.AddDirectMatchingConditions, this.AddDirectMatchingConditions);
            }

            // Pairs are compared only while the check box is ticked, in order, with
            // NamePairComparer deciding element equality. A reordered but otherwise equal list
            // therefore still counts as a change.
            if (this.AddDirectMatchingConditions && this.MatchingColumns != null 
                    && ! this.MatchingColumns.SequenceEqual(this.CastedTransformation.MatchingColumns, new NamePairComparer()))
            {
                propertyChanges.Add("MatchingColumns", this.CastedTransformation.MatchingColumns, this.MatchingColumns);
            }

            // Columns are compared as sets, so reordering the same names alone records no change.
            if (!CollectionUtil.AreSetsEqual<string>
                  (this.CastedTransformation.Columns
                  , this.ctlColumns.GetItems()))
            {
                propertyChanges.Add("Columns", this.CastedTransformation.Columns, new StringCollection(this.ctlColumns.GetItems()));
            }
        }


        public override void Apply()
        {
            this.CastedTransformation.SecondTable = this.SecondTable;
            this.CastedTransformation.MatchColumnName = this.MatchColumnName;
            this.CastedTransformation.LowerBoundaryColumnName = this.LowerBoundaryColumnName;    
            this.CastedTransformation.UpperBoundaryColumnName = this.UpperBoundaryColumnName;    
            this.CastedTransformation.AddDirectMatchingConditions = this.AddDirectMatchingConditions;
            this.CastedTransformation.Columns = new StringCollection(this.ctlColumns.GetItems());
            this.CastedTransformation.MatchingColumns = this.MatchingColumns;
        }


        /// <summary>
        /// Checks run in the order the controls appear. Each failing check handles its own message
        /// or focus, and the first failure returns false.
        /// </summary>
        public override bool Validate()
        {
            if (!this.cboSecondTable.Validate("second table"))
            {
                return false;
            }
            
            // Runs only when a table is selected, checking that the table is calculated before
            // this transformation.
            if (this.SecondTable != null && !ValidationHelper.ValidateTableCalculatedBeforeTransformation(this.GetAction(), this.SecondTable, this.cboSecondTable, "calculation of second table"))
            {
                return false;
            }
            
            if (!this.cboMatchColumnName.ValidateSelection("match column name", null))
            {
                return false;
            }

            if (!this.cboLowerBoundaryColumnName.ValidateSelection("lower boundary column name", null))
            {
                return false;
            }

            if (!this.cboUpperBoundaryColumnName.ValidateSelection("upper boundary column name", null))
            {
                return false;
            }
            // Runs after both boundary selections have passed validation. For example, choosing
            // "From" for both is rejected, and focus goes to the lower-boundary combo.
            if (this.LowerBoundaryColumnName == this.UpperBoundaryColumnName)
            {
                this.cboLowerBoundaryColumnName.Focus();
                MessageService.ShowError("The column names of the lower boundary and the upper boundary cannot be identical.", null);
                return false;
            }

            // Pair mappings are validated only when direct matching is switched on.
            if (this.AddDirectMatchingConditions && !this.ctlMatchingColumns.ValidateMappings())
            {
                return false;
            }

            if (!this.ctlColumns.Validate())
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Rebuilds the column and matching area for the current second-table selection.
        /// SetAvailabilityOfControls runs at the start and again at the end, after the check box
        /// has been reloaded from the transformation.
        /// </summary>
        private void ShowColumnsAndMatches()
        {
            // The matching control is left out here because its visibility follows the check box
            // in SetAvailabilityOfControls.
            WpfUtil.SetVisibility(true, this.grdColumnNames, this.chkAddDirectMatchingConditions, this.tbColumns, this.ctlColumns);

            this.SetAvailabilityOfControls();
            
            this.cboMatchColumnName.Initialize(this.GetInputValues(this.CastedTransformation.MatchColumnName), this.CastedTransformation.MatchColumnName);
            this.ShowSecondTableColumns();

            // Resets the check box from the stored transformation, so a selection change discards
            // an unapplied tick.
            this.AddDirectMatchingConditions = this.CastedTransformation.AddDirectMatchingConditions;

            this.ctlMatchingColumns.SetHostPanel(this.GetContext());
            this.ctlMatchingColumns.SetSourceMetaDataset(this.CastedTransformation.FirstInput);

            // Without a selected table, the matching control gets no target columns and takes its
            // name from the stored table name.
            if (this.SecondTable != null)
            {
                this.ctlMatchingColumns.SetTargetMetaDataset(this.SecondTable.Output);
                this.ctlMatchingColumns.SetSourceName(ContractsUtil.TableName(this.SecondTable.Name));
            }
            else
            {
                this.ctlMatchingColumns.SetTargetMetaDataset(null);
                this.ctlMatchingColumns.SetSourceName(ContractsUtil.TableName(this.CastedTransformation.SecondTableName));
            }
            
            // When the transformation had no second table yet but one is now selected, columns are
            // auto-matched. Otherwise the stored pairs are restored through Clone.
            if (String.IsNullOrEmpty(this.CastedTransformation.SecondTableName) && this.SecondTable != null)
            {
                this.ctlMatchingColumns.AutoMatchColumns();
            }
            else
            {
                this.MatchingColumns = this.CastedTransformation.MatchingColumns.Clone();
            }

            // Field names of the second table's output are offered only once that output is
            // calculated. Otherwise the list runs in local mode with no source names, and the
            // stored columns are still shown.
            if (this.SecondTable != null && MetaDataset.IsCalculated(this.SecondTable.Output))
            {
                this.ctlColumns.SetLocalMode(false);
                this.ctlColumns.Load(this.SecondTable.Output.Dataset.FieldNames
                                          , this.CastedTransformation.Columns
                                          , true);
            }
            else
            {
                this.ctlColumns.SetLocalMode(true);
                this.ctlColumns.Load(null
                                          , this.CastedTransformation.Columns
                                          , true);
            }

            this.SetAvailabilityOfControls();
            // Asks the context to re-evaluate whether a preview is possible with the new settings.
            this.GetContext().CanPreview();
        }
        
        
        /// <summary>
        /// Writes the second-table warning, fills both boundary combos and shows the second table's
        /// name.
        /// </summary>
        private void ShowSecondTableColumns()
        {
            this.lblPrevalidation2.Text = null;
            // A stored name that resolves to no table, while the combo has no items, means there
            // are no columns to offer.
            if (!String.IsNullOrEmpty(this.CastedTransformation.SecondTableName) && this.CastedTransformation.SecondTable == null
                    && this.cboSecondTable.ItemsCount() == 0)
            {
                this.lblPrevalidation2.Text = "The transformation first needs a second table with columns to choose from.";
            }
            else if (this.SecondTable != null && !MetaDataset.IsCalculated(this.SecondTable.Output))
            {
                this.lblPrevalidation2.Text = "The output of the second table has not yet been calculated.";
            }
            
            WpfUtil.SetVisibility(!String.IsNullOrEmpty(this.lblPrevalidation2.Text), lblPrevalidation2);

            // Uncalculated output leaves each boundary combo with a one-item list holding the
            // stored name, so the saved choice still displays.
            if (this.SecondTable != null && MetaDataset.IsCalculated(this.SecondTable.Output))
            {
                this.cboLowerBoundaryColumnName.Initialize(this.SecondTable.Output.Dataset.FieldNames, this.CastedTransformation.LowerBoundaryColumnName);
                this.cboUpperBoundaryColumnName.Initialize(this.SecondTable.Output.Dataset.FieldNames, this.CastedTransformation.UpperBoundaryColumnName);
            }
            else
            {
                this.cboLowerBoundaryColumnName.Initialize(new List<string>() { this.CastedTransformation.LowerBoundaryColumnName }, this.CastedTransformation.LowerBoundaryColumnName);
                this.cboUpperBoundaryColumnName.Initialize(new List<string>() { this.CastedTransformation.UpperBoundaryColumnName }, this.CastedTransformation.UpperBoundaryColumnName);
            }

            // Prefers the selected table's name over the stored name and shortens it to 20
            // characters before display.
            string name = this.SecondTable != null ? this.SecondTable.Name : this.CastedTransformation.SecondTableName;
            name = name.AbbreviateWithEllipsis(20);
            this.tbSecondTableName.Text = ContractsUtil.TableName(name);
        }
        
        
        /// <summary>
        /// The pair editor is visible only while direct matching is ticked. Its add button state is
        /// refreshed each time.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(this.AddDirectMatchingConditions, this.ctlMatchingColumns);

            this.ctlMatchingColumns.RefreshAddButtonState();
        }
        
        
        private void cboSecondTable_SelectionChanged(object sender, System.EventArgs e)
        {
            this.ShowColumnsAndMatches();   
        }


        private void chkAddDirectMatchingConditions_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            this.SetAvailabilityOfControls();   
        }


        /// <summary>
        /// The live combo selection, which can differ from the transformation's SecondTable until
        /// Apply runs.
        /// </summary>
        private Table SecondTable
        {
            get
            {
                return this.cboSecondTable.GetSelectedTable();
            }
        }
        

        public string MatchColumnName
        {
            get
            {
                return this.cboMatchColumnName.SelectedValue;
            }
        }


        public string LowerBoundaryColumnName
        {
            get
            {
                return this.cboLowerBoundaryColumnName.SelectedValue;
            }
        }


        public string UpperBoundaryColumnName
        {
            get
            {
                return this.cboUpperBoundaryColumnName.SelectedValue;
            }
        }


        /// <summary>
        /// Reads IsChecked.Value, so the check box is expected to hold true or false rather than
        /// null.
        /// </summary>
        private bool AddDirectMatchingConditions
        {
            get
            {
                return chkAddDirectMatchingConditions.IsChecked.Value;
            }
            set
            {
                this.chkAddDirectMatchingConditions.IsChecked = value;
            }
        }

        
        /// <summary>
        /// Reads and writes the pairs held by the matching control, not the transformation's
        /// collection.
        /// </summary>
        public NamePairCollection MatchingColumns
        {
            get
            {
                return this.ctlMatchingColumns.GetPairs();
            }
            set
            {
                this.ctlMatchingColumns.SetPairs(value);
            }
        }  
    }
}
