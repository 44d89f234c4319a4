/*
 * Edits a derive-table transformation: ShowPropertiesOverride copies the stored settings into the
 * controls, GetPropertyChangesOverride lists each setting whose control value differs from the
 * stored one, Validate checks the entries, and Apply writes them back. The private properties map
 * each setting to a control's state, so the other methods read and write settings only through
 * them. The conditional toggle and the mode list decide which controls are shown.
 * SetVisibilityOfControls recomputes this once at the end of loading and again on each change to
 * either control.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Windows;

namespace Morph.Controls.Transformations
{
    internal partial class DeriveTableTransformationControl
    {
        public DeriveTableTransformationControl()
        {
            InitializeComponent();
        }

        public DeriveTableTransformation CastedTransformation
        {
            get { return (DeriveTableTransformation)GetAction(); }
        }

        public override void ShowPropertiesOverride()
        {
            // The prevalidation image is shown only when the project holds exactly one table.
            WpfUtil.SetVisibility(GetProject().Tables.Count == 1, new UIElement[] { lblPrevalidation });
            // A stored name with no resolved table object goes to BeginNewTable with that name.
            // Otherwise the chooser is loaded with the resolved table, which may be null.
            if (!string.IsNullOrEmpty(CastedTransformation.SourceTableName) && CastedTransformation.SourceTable is null)
            {
                cboSourceTable.BeginNewTable(GetProject().Tables, CastedTransformation.SourceTableName, ((ActionBase)CastedTransformation).Table, true, null);
            }
            else
            {
                cboSourceTable.LoadTables(GetProject().Tables, CastedTransformation.SourceTable, ((ActionBase)CastedTransformation).Table, null);
            }

            // The handler is detached while the stored value is loaded so that loading does not
            // run SetVisibilityOfControls part way through. Visibility is set once at the end
            // instead.
            tsIsConditional.SelectionChanged -= tsIsConditional_SelectedIndexChanged;
            IsConditional = CastedTransformation.IsConditional;
            tsIsConditional.SelectionChanged += tsIsConditional_SelectedIndexChanged;

            rsConditionalMode.SelectionChanged -= rsConditionalMode_SelectionChanged;
            ConditionalMode = CastedTransformation.ConditionalMode;
            rsConditionalMode.SelectionChanged += rsConditionalMode_SelectionChanged;

            Condition = CastedTransformation.Condition;
            // Field names for the condition editor are supplied only when the action's first input
            // has been calculated.
            if (GetAction().IsFirstInputCalculated)
            {
                ctlCondition.SetFieldNames(GetAction().FirstInput.Dataset.FieldNames);
            }
            SkipIfTableIsEmpty = CastedTransformation.SkipIfTableIsEmpty;
            SetVisibilityOfControls();
        }

        public override void SetInitialFocus()
        {
            cboSourceTable.SetFocus();
        }

        private void SetVisibilityOfControls()
        {
            // ctlCondition is in both lists, so the second call decides its visibility. For
            // example, with the toggle on and a mode other than Condition, the mode controls are
            // shown but the condition box and the empty-table options are hidden.
            WpfUtil.SetVisibility(IsConditional, new UIElement[] { tbConditionalMode, rsConditionalMode, ctlCondition });
            WpfUtil.SetVisibility(IsConditional && ConditionalMode == ConditionalDeriveMode.Condition, new UIElement[] { ctlCondition, tbEmptyTable, rsEmptyTable });
            GetContext().RefreshLayout();
        }

        private void tsIsConditional_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetVisibilityOfControls();
        }

        private void rsConditionalMode_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            SetVisibilityOfControls();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // The source table is compared by reference and the other settings by value. Each
            // difference adds an entry holding a label, the stored value and the new value.
            if (!ReferenceEquals(SourceTable, CastedTransformation.SourceTable))
            {
                propertyChanges.Add(ResourceStrings.Lookup(1419673496), CastedTransformation.SourceTable, SourceTable);
            }
            if (IsConditional != CastedTransformation.IsConditional)
            {
                propertyChanges.Add(ResourceStrings.Lookup(1419640844), CastedTransformation.IsConditional, IsConditional);
            }
            if (ConditionalMode != CastedTransformation.ConditionalMode)
            {
                propertyChanges.Add(ResourceStrings.Lookup(1419640864), CastedTransformation.ConditionalMode, ConditionalMode);
            }
            if (Condition != CastedTransformation.Condition)
            {
                propertyChanges.Add(ResourceStrings.Lookup(1419640890), CastedTransformation.Condition, Condition);
            }
            if (SkipIfTableIsEmpty != CastedTransformation.SkipIfTableIsEmpty)
            {
                propertyChanges.Add(ResourceStrings.Lookup(1419641034), CastedTransformation.SkipIfTableIsEmpty, SkipIfTableIsEmpty);
            }
        }

        public override void Apply()
        {
            // The action's table takes a cloned copy of the source columns, so later edits to
            // either column set do not affect the other; the columns are copied only when a
            // source table is resolved.
            CastedTransformation.SourceTable = SourceTable;
            if (!(SourceTable is null))
            {
                ((ActionBase)CastedTransformation).Table.Columns = SourceTable.Columns.Clone();
            }
            CastedTransformation.IsConditional = IsConditional;
            // Mode, condition and empty-table choice are written only where they apply. With the
            // toggle off, the stored mode and condition keep their previous values; in a mode
            // other than Condition, only the mode is written.
            if (CastedTransformation.IsConditional)
            {
                CastedTransformation.ConditionalMode = ConditionalMode;
                if (ConditionalMode == ConditionalDeriveMode.Condition)
                {
                    CastedTransformation.Condition = Condition;
                    CastedTransformation.SkipIfTableIsEmpty = SkipIfTableIsEmpty;
                }
            }
        }

        public override bool Validate()
        {
            // Checks stop at the first failure. A selection is required first, the table check
            // runs only when a table is resolved, and the condition must be non-empty only in
            // conditional Condition mode.
            if (!cboSourceTable.ValidateSelection(ResourceStrings.Lookup(1419641057), null))
            {
                return false;
            }
            if (!(SourceTable is null) && !ValidationHelper.ValidateTable(GetAction(), SourceTable, cboSourceTable, ResourceStrings.Lookup(1419641078)))
            {
                return false;
            }
            if (IsConditional && ConditionalMode == ConditionalDeriveMode.Condition && !ctlCondition.ValidateNotEmpty(ResourceStrings.Lookup(1419640890), false))
            {
                return false;
            }
            return true;
        }

        private Table SourceTable
        {
            get { return cboSourceTable.GetSelectedTable(); }
        }

        private bool IsConditional
        {
            // Toggle index 1 maps to true and index 0 to false.
            get { return tsIsConditional.GetSelectedIndex() == 1; }
            set { tsIsConditional.SetSelectedIndex(value ? 1 : 0); }
        }

        private ConditionalDeriveMode ConditionalMode
        {
            // The cast maps list positions straight to enum values, so the radio items must stay
            // in the same order as the enum's underlying values.
            get { return (ConditionalDeriveMode)rsConditionalMode.SelectedIndex; }
            set { rsConditionalMode.SelectedIndex = (int)value; }
        }

        public string Condition
        {
            // The expression is trimmed on read, so Apply stores it without surrounding whitespace
            // and the change check compares the trimmed text.
            get { return ctlCondition.Expression.Trim(); }
            set { ctlCondition.Expression = value; }
        }

        private bool SkipIfTableIsEmpty
        {
            // Radio index 0 maps to true; any other index maps to false.
            get { return rsEmptyTable.SelectedIndex == 0; }
            set { rsEmptyTable.SelectedIndex = value ? 0 : 1; }
        }
    }
}
