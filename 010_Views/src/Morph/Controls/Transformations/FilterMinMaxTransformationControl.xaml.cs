/*
 * Edits a row filter action that keeps or removes the top or bottom rows by one column, optionally
 * within groups, through WPF controls that each stand for one action property.
 * ShowPropertiesOverride loads the action's values into the controls. GetPropertyChangesOverride
 * records every control value that differs from the action, Validate checks the inputs, and Apply
 * writes the controls back to the action. Count and Percent exclude each other: only the one
 * picked by the radio buttons is compared, validated or applied. Group columns count only while
 * the group check box is ticked.
 */
using System;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class FilterMinMaxActionControl : ActionEditorBase
    {
        public FilterMinMaxActionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts the base editor's Action on every read, so it throws InvalidCastException if this
        /// editor is bound to a different action type.
        /// </summary>
        public FilterMinMaxAction CastedTransformation
        {
            get { return (FilterMinMaxAction)Action; }
        }

        public override void ShowPropertiesOverride()
        {
            // Handlers are detached while the controls are filled, so setting UsePercent and
            // ProcessInsideGroups below does not run SetVisibilityOfControls for each intermediate
            // state; it runs once at the end, and the handlers are then reattached.
            rbCount.Checked -= rbCount_Checked;
            rbPercent.Checked -= rbPercent_Checked;
            chkProcessInsideGroups.Checked -= chkProcessInsideGroups_CheckedUnchecked;
            chkProcessInsideGroups.Unchecked -= chkProcessInsideGroups_CheckedUnchecked;

            // The prevalidation label is shown only while the first input has not been calculated.
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, lblPrevalidation);
            cboColumnName.Initialize(GetKnownColumns(CastedTransformation.ColumnName), CastedTransformation.ColumnName);
            RemoveRows = CastedTransformation.RemoveRows;
            ProcessBottomRows = CastedTransformation.ProcessBottomRows;
            UsePercent = CastedTransformation.UsePercent;
            // Count and Percent get Clone results rather than the action's own instances;
            // GetPropertyChangesOverride later compares them with Equals.
            Count = CastedTransformation.Count.Clone();
            Percent = CastedTransformation.Percent.Clone();
            ProcessInsideGroups = CastedTransformation.ProcessInsideGroups;

            // With no calculated input there are no field names to offer, so the group control
            // gets a null column list and limited mode, and only the stored selection is passed
            // in.
            if (Action.IsFirstInputCalculated == false)
            {
                ctlGroupColumns.LimitedMode = true;
                ctlGroupColumns.Initialize(null, CastedTransformation.GroupColumns, true);
            }
            else
            {
                ctlGroupColumns.LimitedMode = false;
                ctlGroupColumns.Initialize(CastedTransformation.FirstInput.Dataset.FieldNames, CastedTransformation.GroupColumns, true);
            }

            SetVisibilityOfControls();


            rbCount.Checked += rbCount_Checked;
            rbPercent.Checked += rbPercent_Checked;
            chkProcessInsideGroups.Checked += chkProcessInsideGroups_CheckedUnchecked;
            chkProcessInsideGroups.Unchecked += chkProcessInsideGroups_CheckedUnchecked;
        }

        public override void SetInitialFocus()
        {
            cboColumnName.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Each property is compared on its own, and only a changed one is added, with its old
            // value first and its new value second.
            if (this.ColumnName != CastedTransformation.ColumnName)
            {
                propertyChanges.Add(nameof(CastedTransformation.ColumnName), CastedTransformation.ColumnName, this.ColumnName);
            }

            if (this.RemoveRows != CastedTransformation.RemoveRows)
            {
                propertyChanges.Add(nameof(CastedTransformation.RemoveRows), CastedTransformation.RemoveRows, this.RemoveRows);
            }

            if (this.ProcessBottomRows != CastedTransformation.ProcessBottomRows)
            {
                propertyChanges.Add(nameof(CastedTransformation.ProcessBottomRows), CastedTransformation.ProcessBottomRows, this.ProcessBottomRows);
            }

            if (this.UsePercent != CastedTransformation.UsePercent)
            {
                propertyChanges.Add(nameof(CastedTransformation.UsePercent), CastedTransformation.UsePercent, this.UsePercent);
            }

            // Only the active number mode is compared, so an edit to the hidden value is never
            // reported; this matches Apply, which also writes only the active one.
            if (this.UsePercent == true)
            {
                if (!this.Percent.Equals(CastedTransformation.Percent))
                {
                    propertyChanges.Add(nameof(CastedTransformation.Percent), CastedTransformation.Percent, this.Percent);
                }
            }
            else
            {
                if (!this.Count.Equals(CastedTransformation.Count))
                {
                    propertyChanges.Add(nameof(CastedTransformation.Count), CastedTransformation.Count, this.Count);
                }
            }

            if (this.ProcessInsideGroups != CastedTransformation.ProcessInsideGroups)
            {
                propertyChanges.Add(nameof(CastedTransformation.ProcessInsideGroups), CastedTransformation.ProcessInsideGroups, this.ProcessInsideGroups);
            }

            // Set comparison, so reordering the same group columns is not a change. Because
            // GroupColumns returns an empty collection when grouping is off, unticking the box
            // with stored columns records a change to an empty set.
            if (CollectionUtil.AreSetsEqual(CastedTransformation.GroupColumns, GroupColumns) == false)
            {
                propertyChanges.Add(nameof(CastedTransformation.GroupColumns), CastedTransformation.GroupColumns, this.GroupColumns);
            }
        }

        public override void Apply()
        {
            CastedTransformation.ColumnName = this.ColumnName;
            CastedTransformation.RemoveRows = this.RemoveRows;
            CastedTransformation.ProcessBottomRows = this.ProcessBottomRows;
            CastedTransformation.UsePercent = this.UsePercent;

            // The inactive number keeps whatever value the action already holds.
            if (this.UsePercent == true)
            {
                CastedTransformation.Percent = this.Percent;
            }
            else
            {
                CastedTransformation.Count = this.Count;
            }

            CastedTransformation.ProcessInsideGroups = this.ProcessInsideGroups;
            // With grouping off this assigns an empty collection, clearing any stored group
            // columns.
            CastedTransformation.GroupColumns = this.GroupColumns;
        }

        public override bool Validate()
        {
            // Checks run in order and stop at the first failure; only the number control for the
            // active mode is checked, and group columns only when grouping is on.
            if (!cboColumnName.ValidateSelection("ColumnName", null))
            {
                return false;
            }

            if (this.UsePercent)
            {
                if (!numPercent.Validate("Percent", null))
                {
                    return false;
                }
            }
            else
            {
                if (!numCount.Validate("Count", null))
                {
                    return false;
                }
            }

            if ((this.ProcessInsideGroups == true) && (!ctlGroupColumns.Validate()))
            {
                return false;
            }

            return true;
        }

        private void rbCount_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibilityOfControls();
        }

        private void rbPercent_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibilityOfControls();
        }

        private void chkProcessInsideGroups_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetVisibilityOfControls();
        }

        /// <summary>
        /// Shared by all three handlers and ShowPropertiesOverride; Container.Resize runs after the
        /// visibility changes so the host can adapt to rows that appeared or disappeared.
        /// </summary>
        private void SetVisibilityOfControls()
        {
            WpfUtil.SetVisibility(this.UsePercent, numPercent);
            WpfUtil.SetVisibility(!this.UsePercent, numCount);
            WpfUtil.SetVisibility(this.ProcessInsideGroups, tbGroupColumns, ctlGroupColumns);

            Container.Resize();
        }

        #region Property Handling
        private string ColumnName
        {
            get { return cboColumnName.SelectedValue; }
        }

        private bool RemoveRows
        {
            // Index 1 of the keep/remove selector means true, and any other index means false; the
            // setter writes only 0 or 1.
            get { return rsKeepRemove.SelectedIndex == 1; }
            set { rsKeepRemove.SelectedIndex = value ? 1 : 0; }
        }

        private bool ProcessBottomRows
        {
            get { return rsTopBottom.SelectedIndex == 1; }
            set { rsTopBottom.SelectedIndex = value ? 1 : 0; }
        }

        private bool UsePercent
        {
            // IsChecked.Value throws InvalidOperationException if the radio button is ever left in
            // the null (indeterminate) state.
            get { return this.rbPercent.IsChecked.Value; }
            set
            {
                // Both buttons are set explicitly, so the pair stays consistent even while the
                // Checked handlers are detached.
                this.rbPercent.IsChecked = value;
                this.rbCount.IsChecked = !value;
            }
        }

        private TypifiedNumber Count
        {
            get { return numCount.TypifiedNumber; }
            set { numCount.TypifiedNumber = value; }
        }

        private TypifiedNumber Percent
        {
            get { return numPercent.TypifiedNumber; }
            set { numPercent.TypifiedNumber = value; }
        }

        private bool ProcessInsideGroups
        {
            get { return this.chkProcessInsideGroups.IsChecked.Value; }
            set { this.chkProcessInsideGroups.IsChecked = value; }
        }

        private StringCollection GroupColumns
        {
            get 
            {
                // An unticked group box yields an empty collection whatever is still selected in
                // the group control. Each read builds a new collection.
                if (this.ProcessInsideGroups == false)
                {
                    return new StringCollection(); 
                }

                return new StringCollection(ctlGroupColumns.SelectedItems);
            }
        }
        #endregion
    }
}
