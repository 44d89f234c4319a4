/*
 * Lets the user edit a filter-by-type action. The settings are keep or remove matching values,
 * five value-type checkboxes, and either all columns or a chosen list of columns. Private bool
 * properties map each setting onto a control's SelectedIndex or IsChecked. ShowPropertiesOverride
 * copies the action's values into those controls and then calls ShowColumns, which shows or hides
 * the column picker. ShowColumns also runs whenever the all-columns selector changes, and it asks
 * the hosting Container to resize. GetPropertyChangesOverride and Apply handle ColumnNames only
 * when specific columns are chosen, so in all-columns mode the action's stored names are left as
 * they were.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Views;
using Morph.CSContracts.Util;
using static Views.MessageService;

namespace Morph.Controls.Transformations
{
    internal partial class FilterByTypeActionControl
    {
        public FilterByTypeActionControl()
        {
            InitializeComponent();
        }

        public FilterByTypeAction CastedTransformation => (FilterByTypeAction)Action;

        public override void ShowPropertiesOverride()
        {
            RemoveSelectedValues = CastedTransformation.RemoveSelectedValues;
            FilterText = CastedTransformation.FilterText;
            FilterNumber = CastedTransformation.FilterNumber;
            FilterBoolean = CastedTransformation.FilterBoolean;
            FilterError = CastedTransformation.FilterError;
            FilterEmpty = CastedTransformation.FilterEmpty;
            // The handler is detached while FilterAllColumns is set, so loading does not fire
            // ShowColumns; the explicit call then runs it once. Removing a handler that is not
            // attached has no effect, and re-adding it afterwards leaves exactly one subscription
            // however often this method runs.
            rsFilterAllColumns.SelectionChanged -= rsFilterAllColumns_SelectionChanged;
            FilterAllColumns = CastedTransformation.FilterAllColumns;
            ShowColumns();
            rsFilterAllColumns.SelectionChanged += rsFilterAllColumns_SelectionChanged;
        }

        public override void SetInitialFocus()
        {
            rsRemoveSelectedValues.FocusSelected();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (RemoveSelectedValues != CastedTransformation.RemoveSelectedValues)
                propertyChanges.Add(nameof(CastedTransformation.RemoveSelectedValues), CastedTransformation.RemoveSelectedValues, RemoveSelectedValues);
            if (FilterText != CastedTransformation.FilterText)
                propertyChanges.Add(nameof(CastedTransformation.FilterText), CastedTransformation.FilterText, FilterText);
            if (FilterNumber != CastedTransformation.FilterNumber)
                propertyChanges.Add(nameof(CastedTransformation.FilterNumber), CastedTransformation.FilterNumber, FilterNumber);
            if (FilterBoolean != CastedTransformation.FilterBoolean)
                propertyChanges.Add(nameof(CastedTransformation.FilterBoolean), CastedTransformation.FilterBoolean, FilterBoolean);
            if (FilterError != CastedTransformation.FilterError)
                propertyChanges.Add(nameof(CastedTransformation.FilterError), CastedTransformation.FilterError, FilterError);
            if (FilterEmpty != CastedTransformation.FilterEmpty)
                propertyChanges.Add(nameof(CastedTransformation.FilterEmpty), CastedTransformation.FilterEmpty, FilterEmpty);
            if (FilterAllColumns != CastedTransformation.FilterAllColumns)
                propertyChanges.Add(nameof(CastedTransformation.FilterAllColumns), CastedTransformation.FilterAllColumns, FilterAllColumns);
            // The column selection counts only in specific-columns mode; in all-columns mode the
            // picker is hidden and its contents are ignored.
            if (!FilterAllColumns && !CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.SelectedItems, null))
                propertyChanges.Add(nameof(CastedTransformation.ColumnNames), CastedTransformation.ColumnNames, new StringCollection(ctlColumns.SelectedItems));
        }

        public override void Apply()
        {
            CastedTransformation.RemoveSelectedValues = RemoveSelectedValues;
            CastedTransformation.FilterText = FilterText;
            CastedTransformation.FilterNumber = FilterNumber;
            CastedTransformation.FilterBoolean = FilterBoolean;
            CastedTransformation.FilterError = FilterError;
            CastedTransformation.FilterEmpty = FilterEmpty;
            CastedTransformation.FilterAllColumns = FilterAllColumns;
            // In all-columns mode the stored ColumnNames are kept. Because ShowColumns
            // re-initializes the picker from these stored names, switching back to specific
            // columns shows them again, and any unapplied picker edits are dropped.
            if (!FilterAllColumns)
                CastedTransformation.ColumnNames = new StringCollection(ctlColumns.SelectedItems);
        }

        public override bool Validate()
        {
            // At least one of the five types must be ticked. Otherwise focus moves to the text
            // checkbox and an error is shown.
            if (!FilterText && !FilterNumber && !FilterBoolean && !FilterError && !FilterEmpty)
            {
                chkFilterText.Focus();
                ShowError("Please select at least one type.", null);
                return false;
            }
            // The column picker is validated only when specific columns are chosen.
            return FilterAllColumns || ctlColumns.Validate();
        }

        private void ShowColumns()
        {
            if (!FilterAllColumns)
            {
                // Shows both the label and the picker first; the branch below then hides the label
                // again once the input is calculated.
                WpfUtil.SetVisibility(true, lblPrevalidation, ctlColumns);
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
                    ctlColumns.Initialize(
                        Action.FirstInput.Dataset.FieldNames, CastedTransformation.ColumnNames, true);
                }
            }
            else
            {
                WpfUtil.SetVisibility(false, lblPrevalidation, ctlColumns);
            }
            // The null-conditional skips the resize when no Container is set.
            Container?.Resize();
        }

        private void rsFilterAllColumns_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            ShowColumns();
        }

        private bool RemoveSelectedValues
        {
            // Index 1 means remove matching values and index 0 means keep them. Any other index,
            // such as -1, reads as false.
            get => rsRemoveSelectedValues.SelectedIndex == 1;
            set => rsRemoveSelectedValues.SelectedIndex = value ? 1 : 0;
        }

        private bool FilterText
        {
            // Nullable.Value throws InvalidOperationException if the checkbox ever holds the
            // indeterminate null state; the same applies to the other checkbox properties.
            get => chkFilterText.IsChecked.Value;
            set => chkFilterText.IsChecked = value;
        }

        private bool FilterNumber
        {
            get => chkFilterNumber.IsChecked.Value;
            set => chkFilterNumber.IsChecked = value;
        }

        private bool FilterBoolean
        {
            get => chkFilterBoolean.IsChecked.Value;
            set => chkFilterBoolean.IsChecked = value;
        }

        private bool FilterError
        {
            get => chkFilterError.IsChecked.Value;
            set => chkFilterError.IsChecked = value;
        }

        private bool FilterEmpty
        {
            get => chkFilterEmpty.IsChecked.Value;
            set => chkFilterEmpty.IsChecked = value;
        }

        private bool FilterAllColumns
        {
            // The mapping is the reverse of RemoveSelectedValues: index 0 means all columns, and
            // false sets index 1.
            get => rsFilterAllColumns.SelectedIndex == 0;
            set => rsFilterAllColumns.SelectedIndex = value ? 0 : 1;
        }
    }
}
