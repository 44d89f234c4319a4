/*
 * Edits the new columns of an AddColumnsTransformation, each a name and an expression shown as a
 * row of ctlItems, plus the insert position in ctlInsertPosition. ShowPropertiesOverride binds the
 * result of Clone() on the action's Columns as the ItemsSource; Validate,
 * GetPropertyChangesOverride and Apply all read that bound collection, and Apply assigns it back
 * to the action. When the first input has not been calculated, adding is disabled and name boxes
 * are made read-only; otherwise each row's expression editor gets the input's field names as
 * suggestions.
 */
using System;
using System.Collections.Generic;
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
    /// <summary>
    /// Interaction logic for AddColumnsTransformationControl.xaml
    /// </summary>
    internal partial class AddColumnsTransformationControl : ActionEditorBase
    {
        public AddColumnsTransformationControl()
        {
            InitializeComponent();
            // Row controls exist only after the generator builds containers for the bound items,
            // so per-row setup waits for this event.
            ctlItems.ItemContainerGenerator.StatusChanged +=
                ctlItems_ItemContainerGenerator_StatusChanged;
        }

        public AddColumnsTransformation CastedTransformation
        {
            get { return (AddColumnsTransformation) GetAction(); }
        }

        public override void ShowPropertiesOverride()
        {
            // The prevalidation label is shown only while the first input is not calculated.
            WpfUtil.SetVisibility(!GetAction().IsFirstInputCalculated, lblPrevalidation);

            Columns = CastedTransformation.Columns.Clone();
            // Binding here lets Validate, Apply and GetPropertyChangesOverride delegate
            // insert-position handling to this control.
            ctlInsertPosition.Bind(CastedTransformation.InsertPosition, CastedTransformation.FirstInput);
            SetAvailabilityOfControls();
        }

        public override void SetInitialFocus()
        {
            // Focuses the name field of the first row when there is one, otherwise the Add button.
            if (!CollectionUtil.IsListNullOrEmpty(Columns))
            {
                SelectItemByIndex(ctlItems, 0, StringsEnUs.ColumnNameFieldName);
            }
            else
            {
                btnAdd.Focus();
            }
        }

        public override void Apply()
        {
            CastedTransformation.Columns = Columns;
            // Blank names are filled in on the same collection just assigned to the action.
            ProcessEmptyColumnNames();
            ctlInsertPosition.ApplyChanges();
        }

        public override bool Validate()
        {
            // Checks run in order (empty list, each name, insert position) and the first failure
            // focuses the offending control and stops.
            if (CollectionUtil.IsListNullOrEmpty(Columns))
            {
                btnAdd.Focus();
                MessageService.ShowError(StringsEnUs.AddAtLeastOneColumn, null);
                return false;
            }

            foreach (NameExpressionPair column in Columns)
            {
                if (!ValidationUtil.IsValidColumnName(column.Name))
                {
                    SelectItemByValue(ctlItems, column, StringsEnUs.ColumnNameFieldName);
                    MessageService.ShowError(StringsEnUs.ColumnNameMustFollowValidColumnNameRules, null);
                    return false;
                }
            }

            if (!ctlInsertPosition.IsValid())
            {
                return false;
            }

            return true;
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Columns is null until ShowPropertiesOverride has set an ItemsSource, so nothing is
            // reported then.
            if (Columns == null) 
                return;

            // SequenceEqual is order-sensitive, so reordering columns alone is reported as a
            // change.
            if (!Columns.SequenceEqual(CastedTransformation.Columns, new NameExpressionPairComparer()))
            {
                propertyChanges.Add(StringsEnUs.Columns, CastedTransformation.Columns, Columns);
            }

            ctlInsertPosition.CollectChanges(propertyChanges);
        }

        private void ProcessEmptyColumnNames()
        {
            List<String> currentColumnNames = new List<string>();

            // Existing field names are known only for a calculated first input; otherwise the
            // taken-name list starts empty.
            if (GetAction().IsFirstInputCalculated)
            {
                currentColumnNames = GetAction().FirstInput.Dataset.FieldNames.ToList();
            }
            
            foreach (NameExpressionPair column in Columns)
            {
                if (String.IsNullOrWhiteSpace(column.Name))
                {
                    column.Name = Morph.CSContracts.Util.MorphUtil.SanitizeColumnName("Untitled", currentColumnNames);
                    // Each generated name joins the taken list, so a later blank column is
                    // sanitized against earlier generated names too.
                    currentColumnNames.Add(column.Name);
                }
            }
        }

        private void SetAvailabilityOfControls()
        {
            btnAdd.IsEnabled = GetAction().IsFirstInputCalculated;
            // Reordering needs at least two rows.
            btnReorder.IsEnabled = ctlItems.Items.Count > 1;
        }

        // Input is the user-specified value of the column name.
        private Control GetFirstColumnNameTextBox(String columnName)
        {
            // Matches case-sensitively against the trimmed stored name; First throws if no column
            // matches.
            NameExpressionPair nameExpressionPair =
                Columns.First(e => String.Compare(e.Name.Trim(), columnName, false) == 0);
            return WpfUtil.FindItemControl<TextBox>(ctlItems, nameExpressionPair, StringsEnUs.ColumnNameFieldName, false);
        }

        #region Event Handling

        private void ctlItems_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // The handler runs on every generator status change but acts only once containers
            // exist, since FindItemControl needs the generated row.
            if (ctlItems.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (NameExpressionPair column in ctlItems.Items)
                {
                    if (GetAction().IsFirstInputCalculated)
                    {
                        TypifiedExpressionEditor autoCompleter =
                            WpfUtil.FindItemControl<TypifiedExpressionEditor>(ctlItems, column, StringsEnUs.ExpressionFieldName, true);

                        autoCompleter.SetSuggestions(GetAction().FirstInput.Dataset.FieldNames);
                    }
                    else
                    {
                        TextBox txtName =
                            WpfUtil.FindItemControl<TextBox>(ctlItems, column, StringsEnUs.ColumnNameFieldName, true);
                        // Without a calculated input, names cannot be edited.
                        txtName.IsReadOnly = true;
                    }
                }
            }
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            OnChildChanged(EventArgs.Empty);
        }

        private void ctlExpression_ValueOrTypeChanged(object sender, EventArgs e)
        {
            OnChildChanged(EventArgs.Empty);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Columns.Add(new NameExpressionPair());
            GetContext().ClearStatusBarText();
            // Re-evaluated after the add so the Reorder button reflects the new row count.
            SetAvailabilityOfControls();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            ImageButton btnRemove = (ImageButton)sender;
            // Each remove button's Tag holds the NameExpressionPair of its row.
            Columns.Remove((NameExpressionPair)btnRemove.Tag);
            GetContext().ClearStatusBarText();
            SetAvailabilityOfControls();
        }

        private void btnReorder_Click(object sender, RoutedEventArgs e)
        {
            ReorderDialog<NameExpressionPair>.ShowReorderDialog(
                Columns, StringsEnUs.ReorderColumnsWindowTitle, null, ResourceStrings.Lookup(1419645737), null);
        }

        // ********************************************************************************

        public NameExpressionPairCollection Columns
        {
            get
            {
                return (NameExpressionPairCollection)ctlItems.ItemsSource;
            }

            set
            {
                // Clearing first makes the assignment take effect even when the same collection
                // instance is set again, forcing the rows to be rebuilt.
                ctlItems.ItemsSource = null;
                ctlItems.ItemsSource = value;
            }
        }

        #endregion Event Handling
    }
}
