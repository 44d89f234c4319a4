/*
 * Edits an AggregateTransformation: the grouping columns in ctlGroupings and the aggregate columns
 * shown as rows of ctlAggregations. ShowPropertiesOverride loads the groupings from the action,
 * passing the input's field names only when the first input is calculated, and binds a Clone() of
 * AggregateColumns. Once row containers exist, the StatusChanged handler fills each row's column,
 * aggregation and separator combo boxes. Validate, GetPropertyChangesOverride and Apply then read
 * the bound collection and the groupings control, while row edits only raise OnChildChanged.
 */
using System;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.Controls;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class AggregateTransformationControl : ActionEditorBase
    {
        public AggregateTransformationControl()
        {
            InitializeComponent();
            // Row setup waits for container generation, and button availability follows adds and
            // removes through the Items collection-changed event.
            ctlAggregations.ItemContainerGenerator.StatusChanged += ctlAggregations_ItemContainerGenerator_StatusChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)ctlAggregations.Items).CollectionChanged += ctlAggregations_CollectionChanged;
        }

        public AggregateTransformation CastedTransformation
        {
            get { return (AggregateTransformation)GetAction(); }
        }

        public override void ShowPropertiesOverride()
        {
            WpfUtil.SetVisibility(!GetAction().IsFirstInputCalculated, lblPrevalidation);

            if (!GetAction().IsFirstInputCalculated)
            {
                // Without a calculated input there is no field list, so the groupings control is
                // loaded in local mode with null names.
                ctlGroupings.SetLocalMode(true);
                ctlGroupings.Load(null, CastedTransformation.GroupColumns, true);
            }
            else
            {
                ctlGroupings.SetLocalMode(false);
                ctlGroupings.Load(CastedTransformation.FirstInput.Dataset.FieldNames, CastedTransformation.GroupColumns, true);
            }

            // Setting the property rebinds ctlAggregations, so rows are regenerated and set up by
            // the StatusChanged handler.
            AggregateColumns = CastedTransformation.AggregateColumns.Clone();
            // Called directly because rebinding the ItemsSource is not an Add or Remove, which the
            // collection-changed handler ignores.
            SetAvailabilityOfControls();
        }

        public override void SetInitialFocus()
        {
            if (!CollectionUtil.IsListNullOrEmpty(AggregateColumns))
            {
                // Focuses the first row's column picker if any, otherwise the add button.
                SelectItemByIndex(ctlAggregations, 0, StringsEnUs.ColumnFieldName);
            }
            else
            {
                btnAddAggregation.Focus();
            }
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Nothing is bound before ShowPropertiesOverride, so there are no changes to collect.
            if (AggregateColumns == null) return;

            // Order matters here: reordering aggregates alone counts as a change.
            if (!AggregateColumns.SequenceEqual(CastedTransformation.AggregateColumns, new AggregateColumnComparer()))
            {
                propertyChanges.Add(StringsEnUs.AggregateColumns, CastedTransformation.AggregateColumns, AggregateColumns);
            }

            // Groupings are compared as sets, so reordering groupings alone is not reported.
            if (!CollectionUtil.AreSetsEqual(CastedTransformation.GroupColumns, ctlGroupings.GetItems(), null))
            {
                propertyChanges.Add(StringsEnUs.Groupings, CastedTransformation.GroupColumns,
                    new StringCollection(ctlGroupings.GetItems()));
            }
        }

        public override void Apply()
        {
            CastedTransformation.AggregateColumns = AggregateColumns;
            // The groupings are stored as a new StringCollection built from the control's current
            // items.
            CastedTransformation.GroupColumns = new StringCollection(ctlGroupings.GetItems());
        }

        public override bool Validate()
        {
            // Checks run in order (empty list, missing column, duplicates) and stop at the first
            // failure after focusing the offending row.
            if (CollectionUtil.IsListNullOrEmpty(AggregateColumns))
            {
                btnAddAggregation.Focus();
                MessageService.ShowError(StringsEnUs.AddAtLeastOneAggregateColumn, null);
                return false;
            }

            // Check for no column selected.
            foreach (AggregateColumn aggregateColumn in AggregateColumns)
            {
                // A blank or whitespace column name means no column was chosen in that row.
                if (String.IsNullOrWhiteSpace(aggregateColumn.ColumnName))
                {
                    SelectItemByValue(ctlAggregations, aggregateColumn, StringsEnUs.ColumnFieldName);
                    MessageService.ShowError(StringsEnUs.SelectCurrentColumnNameAndRetry, null);
                    return false;
                }
            }

            // Check for duplicate aggregates.
            AggregateColumnCollection duplicates = AggregateColumns.GetDuplicates();
            // The message wording depends on the count: with exactly one duplicate the Its text is
            // used, with two or more the TheirCollective text, followed by all duplicates
            // comma-delimited.
            if (!CollectionUtil.IsListNullOrEmpty(duplicates))
            {
                string warning = String.Format(StringsEnUs.ChangeTheDuplicateAggregatesToUnique,
                    (duplicates.Count == 1) ? StringsEnUs.Its : StringsEnUs.TheirCollective, 
                    duplicates.ToCommaDelimitedString());
                // Focuses the first row whose column name equals that of the first duplicate,
                // which may be a row using a different aggregation of the same column.
                SelectItemByValue(ctlAggregations,
                    AggregateColumns.First(e => e.ColumnName == duplicates[0].ColumnName),
                    StringsEnUs.ColumnFieldName);
                MessageService.ShowError(warning, null);
                return false;
            }

            return true;
        }

        private void SetAvailabilityOfControls()
        {
            btnAddAggregation.IsEnabled = GetAction().IsFirstInputCalculated;
            // Reordering needs at least two rows.
            btnReorder.IsEnabled = (ctlAggregations.Items.Count > 1);
        }

        // Concat related controls should not be visible, unless the aggregation type was Concat.
        private void SetConcatenateControlsVisibility(EnumComboBox cboAggregation)
        {
            // The combo box's Tag holds its row's AggregateColumn, which identifies the row's
            // container.
            AggregateColumn aggergateColumn = (AggregateColumn) cboAggregation.Tag;
            StackPanel panel =
                WpfUtil.FindItemControl<StackPanel>(ctlAggregations, aggergateColumn, StringsEnUs.Container, true);

            // The concatenate panel, holding the separator, is visible only when the row's
            // aggregation is Concatenate.
            WpfUtil.SetVisibility(cboAggregation.SelectedEnumValue<Aggregation>() == Aggregation.Concatenate, panel);

            GetContext().ClearStatusBarText();
        }

        // ********************************************************************************

        #region Event Handling

        private void ctlAggregations_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (ctlAggregations.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (AggregateColumn aggregateColumn in ctlAggregations.Items)
                {
                    MissableComboBox cboColumnName = WpfUtil.FindItemControl<MissableComboBox>(ctlAggregations, aggregateColumn, StringsEnUs.ColumnFieldName, true);
                    // Passing the current column as the selected value keeps it listed, marked not
                    // found, even when it is absent from the offered values.
                    cboColumnName.Initialize(GetInputValues(aggregateColumn.ColumnName), aggregateColumn.ColumnName);
                    
                    EnumComboBox cboAggregation = WpfUtil.FindItemControl<EnumComboBox>(ctlAggregations, aggregateColumn, StringsEnUs.AggregationFieldName, false);
                    cboAggregation.Initialize<Aggregation>(aggregateColumn.Aggregation, default(Aggregation));

                    EnumComboBox cboSeparator = WpfUtil.FindItemControl<EnumComboBox>(ctlAggregations, aggregateColumn, StringsEnUs.SeparatorFieldName, false);
                    cboSeparator.Initialize<TextSeparatorType>(
                        aggregateColumn.Separator, TextSeparatorType.UserSpecified);
                    cboSeparator.InsertSeparator((int)TextSeparatorType.Other);
                    // Applies the Concatenate-only visibility for the row's initial aggregation.
                    SetConcatenateControlsVisibility(cboAggregation);
                }
            }
        }

        private void ctlAggregations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove update the buttons; other actions, such as a reset from
            // rebinding, rely on the explicit call in ShowPropertiesOverride.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                SetAvailabilityOfControls();
            }
        }

        private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnChildChanged(EventArgs.Empty);
        }

        private void cboAggregation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnumComboBox cboAggregation = (EnumComboBox) sender;
            // Visibility is updated before the change is announced to listeners.
            SetConcatenateControlsVisibility(cboAggregation);
            OnChildChanged(EventArgs.Empty);
        }

        private void chkDistinct_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            OnChildChanged(EventArgs.Empty);
        }

        private void cboSeparator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnChildChanged(EventArgs.Empty);
        }

        private void btnAddAggregation_Click(object sender, RoutedEventArgs e)
        {
            // No explicit availability update is needed; the Items collection-changed handler runs
            // it after the row is added.
            AggregateColumns.Add(new AggregateColumn());
            GetContext().ClearStatusBarText();
        }

        private void btnRemoveAggregation_Click(object sender, RoutedEventArgs e)
        {
            ImageButton btnRemove = (ImageButton)sender;
            // Each remove button's Tag holds its row's AggregateColumn.
            AggregateColumns.Remove((AggregateColumn)btnRemove.Tag);
            GetContext().ClearStatusBarText();
        }

        private void btnReorder_Click(object sender, RoutedEventArgs e)
        {
            ReorderDialog<AggregateColumn>.ShowReorderDialog(
                AggregateColumns, StringsEnUs.ReorderAggregatesWindowTitle,
                null, ResourceStrings.Lookup(1419645737), null);
        }

        #endregion

        // ********************************************************************************

        public AggregateColumnCollection AggregateColumns
        {
            get
            {
                return (AggregateColumnCollection)ctlAggregations.ItemsSource;
            }

            set
            {
                // Clearing first makes the assignment take effect even for the same collection
                // instance, so the rows are rebuilt.
                ctlAggregations.ItemsSource = null;
                ctlAggregations.ItemsSource = value;
            }
        }
    }
}
