/*
 * Edits a KeepDuplicatesAction through a two-option selector: compare all columns, or compare a
 * chosen column list that is shown only for the second option. ShowPropertiesOverride sets the
 * selector from the action, and ShowColumns rebuilds the list on load and after every selector
 * change. GetPropertyChangesOverride, Validate and Apply read the same selector and list.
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
    /// Interaction logic for KeepDuplicatesActionControl.xaml
    /// </summary>
    internal partial class KeepDuplicatesActionControl : ActionEditorBase
    {
        public KeepDuplicatesActionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast runs on each access, so a different action type throws InvalidCastException.
        /// </summary>
        public KeepDuplicatesAction CastedTransformation => (KeepDuplicatesAction) Action;

        public override void ShowPropertiesOverride()
        {
            CompareAllColumns = CastedTransformation.CompareAllColumns;

            ShowColumns();
        }

        public override void SetInitialFocus()
        {
            rsColumns.FocusSelected();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (CompareAllColumns != CastedTransformation.CompareAllColumns)
            {
                propertyChanges.Add("CompareAllColumns", CastedTransformation.CompareAllColumns, CompareAllColumns);
            }
            // The lists are compared with AreSetsEqual; on a difference, a new StringCollection
            // built from the current selection is recorded.
            if (!CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.SelectedItems))
            {
                propertyChanges.Add("ColumnNames", CastedTransformation.ColumnNames, new StringCollection(ctlColumns.SelectedItems));
            }
        }

        public override void Apply()
        {
            CastedTransformation.CompareAllColumns = CompareAllColumns;
            // When all columns are compared, the stored list is replaced with an empty collection
            // rather than keeping the earlier picks.
            if (CompareAllColumns)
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
            // The column list is validated only when specific columns are required.
            return CompareAllColumns || ctlColumns.Validate();
        }

        private void ShowColumns()
        {
            if (CompareAllColumns)
            {
                WpfUtil.SetVisibility(false, lblPrevalidation, ctlColumns);
            }
            else
            {
                WpfUtil.SetVisibility(true, ctlColumns);
                // While the first input is uncalculated, the list runs in limited mode and
                // receives null instead of field names, keeping the stored names. Afterwards it
                // offers the input dataset's field names.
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
            Container?.Resize();
        }

        private void rsColumns_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            ShowColumns();
        }

        /// <summary>
        /// Selector index 0 means all columns, and any other index means false. The setter writes 0
        /// or 1, so false selects index 1.
        /// </summary>
        private bool CompareAllColumns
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
