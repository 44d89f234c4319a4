/*
 * Edits a merge transformation through four inputs: a combo box picks the second table, a mapping
 * control pairs columns of the transformation's first input with the second table's output, radio
 * buttons pick the merge mode, and a list control picks the columns. ShowPropertiesOverride loads
 * the form from the transformation, and both it and any later table selection call
 * ShowColumnsAndMatches to rebuild the dependent controls. GetPropertyChangesOverride records each
 * differing value as a named change, Validate checks the form, and Apply writes the control states
 * back to the transformation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>Form with controls for merge transformation</summary>
    internal partial class MergeTransformationControl : ActionEditorBase
    {
        /// <summary>Constructor</summary>
        public MergeTransformationControl()
        {
            // Creates the named controls that every property and method below reads, so it must
            // run before any of them.
            InitializeComponent();
        }

        #region Public properties

        /// <summary>Castet transformation</summary>
        public MergeTransformation CastedTransformation => (MergeTransformation)GetAction();

        #endregion

        #region Public methods

        /// <summary>Shows properties of transformation in form</summary>
        public override void ShowPropertiesOverride()
        {
            // Reset first because the metadata warning below is appended with +=, so both messages
            // can show together without text left from an earlier showing.
            lblPrevalidation1.Text = null;
            if (GetProject().Tables.Count == 1 && string.IsNullOrEmpty(CastedTransformation.SecondTableName))
                lblPrevalidation1.Text = "The solution has only one table. The merging transformation cannot be used.";
            if (!GetAction().IsFirstInputCalculated)
                lblPrevalidation1.Text += "Metadata are not calculated. Please open the solution properties and click\n" +
                    "calculate in tab Metadata of properties. Then reopen the merge transformation.";
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblPrevalidation1.Text), lblPrevalidation1);

            // The handler is detached while the combo box is filled so loading does not fire
            // ShowColumnsAndMatches; it is reattached at the end of the block.
            cboSecondTable.SelectionChanged -= cboSecondTable_SelectionChanged;
            // A stored name with no resolved table goes to BeginNewTable with that name; otherwise
            // LoadTables gets the resolved table. Both calls receive the transformation's own
            // Table.
            if (!string.IsNullOrEmpty(CastedTransformation.SecondTableName) && CastedTransformation.SecondTable == null)
                cboSecondTable.BeginNewTable(GetProject().Tables, CastedTransformation.SecondTableName,
                    CastedTransformation.Table, true, null);
            else
                cboSecondTable.LoadTables(GetProject().Tables, CastedTransformation.SecondTable,
                    CastedTransformation.Table, null);
            cboSecondTable.SelectionChanged += cboSecondTable_SelectionChanged;

            // The dependent controls are hidden only when there is neither a stored name nor a
            // selected table; in every other case ShowColumnsAndMatches shows them.
            if (string.IsNullOrEmpty(CastedTransformation.SecondTableName) && SecondTable == null)
                WpfUtil.SetVisibility(false, tbMatchingColumns, ctlMatchingColumns, tbMergeMode, rsMergeMode,
                    lblPrevalidation2, ctlColumns);
            else
                ShowColumnsAndMatches();
        }

        /// <summary>Sets initial focus in form</summary>
        public override void SetInitialFocus()
        {
            cboSecondTable.FocusSelector();
        }

        /// <summary>Gets changes of properties made in form</summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Tables are compared as references. The name change is recorded only when a table is
            // selected, so clearing the selection records only the table change.
            if (SecondTable != CastedTransformation.SecondTable) 
            {
                propertyChanges.SetChange("second_table", CastedTransformation.SecondTable, SecondTable);
                if(SecondTable != null)
                    propertyChanges.SetChange("second_table_name", CastedTransformation.SecondTableName, SecondTable.Name);
            }
            // With no pairs from the mapping control, the remaining comparisons are skipped.
            if (MatchingColumns == null)
                return;
            // This is an ordered comparison using NamePairComparer, so the same pairs in another
            // order count as a change, while columns below are compared as sets.
            if(!MatchingColumns.SequenceEqual(CastedTransformation.MatchingColumns, new NamePairComparer()))
                propertyChanges.SetChange("matching_columns", CastedTransformation.MatchingColumns, MatchingColumns);
            if(MergeMode != CastedTransformation.MergeMode)
                propertyChanges.SetChange("merge_mode", CastedTransformation.MergeMode, MergeMode);
            if (!CollectionUtil.AreSetsEqual<string>(CastedTransformation.Columns, ctlColumns.GetItems(), null))
                propertyChanges.SetChange("columns", CastedTransformation.Columns,
                    new StringCollection(ctlColumns.GetItems()));
        }

        /// <summary>Applies states of controls to transformation</summary>
        public override void Apply()
        {
            // All four values are written whether or not they changed; MatchingColumns is read
            // live from the mapping control.
            CastedTransformation.SecondTable = SecondTable;
            CastedTransformation.MergeMode = MergeMode;
            CastedTransformation.Columns = new StringCollection(ctlColumns.GetItems());
            CastedTransformation.MatchingColumns = MatchingColumns;
        }

        /// <summary>Validates current state of controls</summary>
        public override bool Validate()
        {
            // The checks run in order and stop at the first failure: a table is chosen, it has the
            // same first input, then the column mappings are valid.
            if (!cboSecondTable.ValidateNotEmpty("Second table", null)) return false;
            if (SecondTable != null)
                if (!ValidationHelper.ValidateTableHasSameFirstInputAs(GetAction(), SecondTable, cboSecondTable, "Second table"))
                    return false;
            if (!ctlMatchingColumns.ValidateMappings()) return false;
            return true;
        }

        #endregion
        #region Helper methods

        /// <summary>Shows matching and columns controls</summary>
        private void ShowColumnsAndMatches()
        {
            // lblPrevalidation2 is left out here because its visibility depends on whether a
            // message is set below.
            WpfUtil.SetVisibility(true, tbMatchingColumns, ctlMatchingColumns, tbMergeMode, rsMergeMode, ctlColumns);

            lblPrevalidation2.Text = null;
            // The missing-table message applies only when a name is stored but no table is
            // resolved or selected; a selected table whose output is not calculated gets the
            // inputs message instead.
            if (!string.IsNullOrEmpty(CastedTransformation.SecondTableName) && CastedTransformation.SecondTable == null &&
                SecondTable == null)
                lblPrevalidation2.Text = "The second table was not defined or was deleted.\n" +
                    "Please select the second table, define its load transformation and its calculated metadata in properties.";
            else if(SecondTable != null && !SecondTable.Output.IsCalculated())
                lblPrevalidation2.Text = "The second table must be defined as input." +
                    " Open properties of the second table and do inputs. Then come back\n and click on this transformation.";
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblPrevalidation2.Text), lblPrevalidation2);

            ctlMatchingColumns.SetHostPanel(GetContext());
            // The source is always this transformation's first input. The target is the second
            // table's output, or null when no table is selected, in which case the displayed name
            // comes from the stored name.
            ctlMatchingColumns.SetSourceMetaDataset(CastedTransformation.FirstInput);
            if (SecondTable != null)
            {
                ctlMatchingColumns.SetTargetMetaDataset(SecondTable.Output);
                ctlMatchingColumns.SetSourceName(ContractsUtil.TableName(SecondTable.Name));
            }
            else
            {
                ctlMatchingColumns.SetTargetMetaDataset(null);
                ctlMatchingColumns.SetSourceName(ContractsUtil.TableName(CastedTransformation.SecondTableName));
            }
            // Auto-matching happens only when no name is stored yet and a table is selected. Once
            // a name is stored, choosing another table restores a clone of the stored pairs rather
            // than matching again.
            if (string.IsNullOrEmpty(CastedTransformation.SecondTableName) && SecondTable != null)
                ctlMatchingColumns.AutoMatchColumns();
            else
                MatchingColumns = CastedTransformation.MatchingColumns.Clone();

            // With a calculated output, the column list offers that dataset's field names.
            // Otherwise it falls back to local mode with only the stored columns.
            if(SecondTable != null && SecondTable.Output.IsCalculated())
            {
                ctlColumns.SetLocalMode(false);
                ctlColumns.Load(SecondTable.Output.Dataset.FieldNames, CastedTransformation.Columns, true);
            }
            else
            {
                ctlColumns.SetLocalMode(true);
                ctlColumns.Load(null, CastedTransformation.Columns, true);
            }

            string tableName = SecondTable != null ? SecondTable.Name : CastedTransformation.SecondTableName;
            // Shortened to 20 characters so the radio labels stay compact.
            tableName = tableName.AbbreviateWithEllipsis(20);
            tbMergeMode.Text = "Merge strategies:";
            // Label indexes 0–2 must follow the MergeMode order, because the MergeMode property
            // casts the selected index directly.
            rsMergeMode.SetItemText(0, "Include all rows in " + tableName);
            rsMergeMode.SetItemText(1, "Select only rows from " + tableName);
            rsMergeMode.SetItemText(2, "Exclude rows of the second table");
            // Restored after the labels are set so the stored mode is shown on the relabelled
            // buttons.
            MergeMode = CastedTransformation.MergeMode;
            GetContext().RedrawFileTree();
        }
        
        /// <summary>Shows matching and columns controls when a new second table was selected</summary>
        void cboSecondTable_SelectionChanged(object sender, EventArgs e)
        {
            ShowColumnsAndMatches();
        }

        #region Control tags

        /// <summary>Gets selected table in combo box</summary>
        Table SecondTable => cboSecondTable.GetSelectedTable();

        /// <summary>Gets or sets merge mode given by radio buttons</summary>
        MergeMode MergeMode
        {
            // Index and enum are converted by plain casts, so radio button order and MergeMode
            // values must stay aligned.
            get { return (MergeMode)rsMergeMode.SelectedIndex; }
            set { rsMergeMode.SelectedIndex = (int)value; }
        }

        #endregion
        #region Matching columns

        /// <summary>Gets or sets selected matching columns</summary>
        public NamePairCollection MatchingColumns
        {
            // Read from the control on every access, so it reflects unapplied edits; Apply and
            // GetPropertyChangesOverride both rely on this.
            get { return ctlMatchingColumns.GetPairs(); }
            set { ctlMatchingColumns.SetPairs(value); }
        }

        #endregion

        #endregion
    }
}
