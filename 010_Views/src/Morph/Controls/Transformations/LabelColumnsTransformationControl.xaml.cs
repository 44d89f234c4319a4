/*
 * Edits a LabelColumnsAction with a row-count combo and a two-option selector: rename all columns,
 * or rename a chosen column list that is shown only for the second option. ShowPropertiesOverride
 * copies both settings into the controls and builds the list. ShowColumns runs again on every
 * selector change. GetPropertyChangesOverride, Validate and Apply read the row count, selector and
 * list.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for LabelColumnsTransformationControl.xaml (the editor of the built LabelColumnsAction)
    /// </summary>
    internal partial class LabelColumnsActionControl : ActionEditorBase
    {
        public LabelColumnsActionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast is repeated on each access, so any other action type throws
        /// InvalidCastException.
        /// </summary>
        public LabelColumnsAction CastedTransformation => (LabelColumnsAction)Action;

        public override void ShowPropertiesOverride()
        {
            // Both settings are set before ShowColumns, because ShowColumns reads the selector to
            // choose what to show.
            RowCount = CastedTransformation.RowCount;
            RenameAllColumns = CastedTransformation.RenameAllColumns;
            ShowColumns();
        }

        public override void SetInitialFocus()
        {
            cboRowCount.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // nameof keeps the recorded property names in step with the action's own property
            // names.
            if (RowCount != CastedTransformation.RowCount)
            {
                propertyChanges.Add(nameof(CastedTransformation.RowCount), CastedTransformation.RowCount, RowCount);
            }
            if (RenameAllColumns != CastedTransformation.RenameAllColumns)
            {
                propertyChanges.Add(nameof(CastedTransformation.RenameAllColumns), CastedTransformation.RenameAllColumns, RenameAllColumns);
            }
            // The lists are compared with AreSetsEqual; when they differ, the change records a new
            // StringCollection built from the current selection.
            if (!CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.SelectedItems))
            {
                propertyChanges.Add(nameof(CastedTransformation.ColumnNames), CastedTransformation.ColumnNames, new StringCollection(ctlColumns.SelectedItems));
            }
        }

        public override void Apply()
        {
            CastedTransformation.RowCount = RowCount;
            CastedTransformation.RenameAllColumns = RenameAllColumns;
            // With all columns renamed, the stored column list becomes an empty collection.
            if (RenameAllColumns)
            {
                CastedTransformation.ColumnNames = new StringCollection();
            }
            else
            {
                CastedTransformation.ColumnNames = new StringCollection(ctlColumns.SelectedItems);
            }
        }

        public override bool Validate()
        {
            // The column list is checked only when specific columns are to be renamed.
            return RenameAllColumns || ctlColumns.Validate();
        }

        private void ShowColumns()
        {
            if (RenameAllColumns)
            {
                WpfUtil.SetVisibility(false, lblPrevalidation, ctlColumns);
            }
            else
            {
                WpfUtil.SetVisibility(true, ctlColumns);
                // Before the first input is calculated, the list runs in limited mode with null
                // field names and the stored names. After that, it offers the input dataset's
                // field names.
                if (!Action.IsFirstInputCalculated)
                {
                    WpfUtil.SetVisibility(true, lblPrevalidation);
                    ctlColumns.LimitedMode = true;
                    ctlColumns.Initialize(null, CastedTransformation.ColumnNames, true);
                }
                else
                {
                    WpfUtil.SetVisibility(false, lblPrevalidation);
                    ctlColumns.LimitedMode = false;
                    ctlColumns.Initialize(Action.FirstInput.Dataset.FieldNames, CastedTransformation.ColumnNames, true);
                }
            }
            // The resize runs after the visibility changes above.
            Container.Resize();
       }

        private void rsColumns_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            ShowColumns();
        }

        /// <summary>
        /// The row count is the combo index plus one: index 0 reads as 1, and setting 3 selects
        /// index 2.
        /// </summary>
        private int RowCount
        {
            get
            {
                return cboRowCount.SelectedIndex + 1;
            }

            set
            {
                cboRowCount.SelectedIndex = value - 1;
            }
        }

        /// <summary>
        /// Index 0 means rename all columns; the setter writes 0 for true and 1 for false.
        /// </summary>
        private bool RenameAllColumns
        {
            get
            {
                return rsColumns.SelectedIndex == 0;
            }

            set
            {
                rsColumns.SelectedIndex = value ? 0 : 1;
            }
        }
    }
}
