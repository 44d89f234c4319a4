/*
 * A WPF control for editing rows that map a destination database column, chosen in a combo box, to
 * a source column name or a constant, entered in a ParameterEditor2. The rows are MatchingDbColumn
 * items bound as the ItemsSource of ctlMatchingColumns. After container generation, each row's
 * controls receive DbColumnNames and ColumnNames as choices. The two change handlers fill in the
 * other side of a row when a name matches on both sides, ignoring case. Validate checks the rows
 * in a fixed order and focuses the first offending control. InitializeDefaultValues builds rows by
 * pairing the two name lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    internal partial class MatchingDbColumnsControl : UserControl
    {
        /// <summary>
        /// Both lists start empty. Assigning a new list does not re-check the Add button;
        /// SetAvailabilityOfControls has to be called after it.
        /// </summary>
        public List<string> DbColumnNames { get; set; } = [];
        public List<string> ColumnNames { get; set; } = [];

        public MatchingDbColumnsControl()
        {
            InitializeComponent();

            // MatchingColumns stays null until it is assigned. SetAvailabilityOfControls treats
            // null as a reason to disable Add.
            ctlMatchingColumns.ItemContainerGenerator.StatusChanged += ctlMatchingColumns_ItemContainerGenerator_StatusChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)ctlMatchingColumns.Items).CollectionChanged += ctlMatchingColumns_CollectionChanged;
        }

        public ActionContainer Container { get; set; }

        void ctlMatchingColumns_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (ctlMatchingColumns.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (MatchingDbColumn matchingColumn in ctlMatchingColumns.Items)
                {
                    MissableItemComboBox cboDbColumnName = WpfUtil.FindItemControl<MissableItemComboBox>(ctlMatchingColumns, matchingColumn, CommonConstants.DbColumnName, true);

                    // With no database column list, the combo offers only the row's current
                    // database column name.
                    if (!CollectionUtil.IsListNullOrEmpty(DbColumnNames))
                        cboDbColumnName.LoadItemsFromStrings(DbColumnNames, matchingColumn.DbColumnName, false);
                    else
                        cboDbColumnName.LoadItemsFromStrings(new[] { matchingColumn.DbColumnName }, matchingColumn.DbColumnName, false);

                    Views.ParameterEditor2 txtColumnNameOrValue = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlMatchingColumns, matchingColumn, CommonConstants.ColumnNameOrValue, true);

                    // With no source column list, a text-box row offers only its own current
                    // value, while a constant row gets no list.
                    if (!CollectionUtil.IsListNullOrEmpty(ColumnNames))
                        txtColumnNameOrValue.SetListValues(ColumnNames);
                    else if (matchingColumn.ColumnNameOrValue.Type == TypifiedTextType.TextBox)
                        txtColumnNameOrValue.SetListValues(new[] { matchingColumn.ColumnNameOrValue.Value });
                }
            }
        }

        private void ctlMatchingColumns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action.IsOneOf(System.Collections.Specialized.NotifyCollectionChangedAction.Add, System.Collections.Specialized.NotifyCollectionChangedAction.Remove))
                SetAvailabilityOfControls();
        }

        public void SetAvailabilityOfControls()
        {
            // Add is enabled while there are fewer rows than database columns. With 4 database
            // columns and 4 rows, it turns off.
            btnAdd.IsEnabled = MatchingColumns != null && !CollectionUtil.IsListNullOrEmpty(DbColumnNames)
                && MatchingColumns.Count < DbColumnNames.Count();
        }

        private void cboDbColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterSortHost cbo = (FilterSortHost)sender;
            // The combo's Tag holds the row it edits.
            MatchingDbColumn matchingColumn = (MatchingDbColumn)cbo.Tag;

            // The source is filled in only when it is an empty text-box value and the chosen
            // database column also appears among the source columns, ignoring case. For example,
            // picking "CustomerId" while "customerid" is a source column sets the value to
            // "CustomerId".
            if (matchingColumn.ColumnNameOrValue.Type == TypifiedTextType.TextBox && !matchingColumn.ColumnNameOrValue.HasValue &&
                !CollectionUtil.IsListNullOrEmpty(ColumnNames) &&
                !string.IsNullOrEmpty(matchingColumn.DbColumnName) &&
                ColumnNames.Contains(matchingColumn.DbColumnName, StringComparer.InvariantCultureIgnoreCase))
            {
                // The model is changed directly, so ReloadValue is needed to show the new value in
                // the editor.
                matchingColumn.ColumnNameOrValue.Value = matchingColumn.DbColumnName;
                Views.ParameterEditor2 txtColumnNameOrValue = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlMatchingColumns, matchingColumn, CommonConstants.ColumnNameOrValue, true);
                txtColumnNameOrValue?.ReloadValue();
            }

            OnPropertyChanged(EventArgs.Empty);
        }

        void ctlColumnName_TypeOrValueChanged(object sender, EventArgs e)
        {
            Views.ParameterEditor2 ctlColumnNameOrValue = (Views.ParameterEditor2)sender;
            MatchingDbColumn matchingColumn = (MatchingDbColumn)ctlColumnNameOrValue.Tag;

            // This is the reverse fill. It runs when a typed source name matches a database
            // column, ignoring case, and the row has no database column yet.
            if (matchingColumn.ColumnNameOrValue.Type == TypifiedTextType.TextBox && matchingColumn.ColumnNameOrValue.HasValue &&
                string.IsNullOrEmpty(matchingColumn.DbColumnName) &&
                !CollectionUtil.IsListNullOrEmpty(DbColumnNames) && DbColumnNames.Contains(matchingColumn.ColumnNameOrValue.Value, StringComparer.InvariantCultureIgnoreCase))
            {
                FilterSortHost cboDbColumnName = WpfUtil.FindItemControl<FilterSortHost>(ctlMatchingColumns, matchingColumn, CommonConstants.DbColumnName, true);

                if (cboDbColumnName != null)
                    cboDbColumnName.SelectedValue = matchingColumn.ColumnNameOrValue.Value;
            }

            OnPropertyChanged(EventArgs.Empty);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            MatchingColumns.Add(new MatchingDbColumn());

            OnPropertyChanged(EventArgs.Empty);

            Container?.Resize();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            Controls.ImageButton imageButton = (Controls.ImageButton)sender;
            MatchingColumns.Remove((MatchingDbColumn)imageButton.Tag);

            OnPropertyChanged(EventArgs.Empty);

            Container?.Resize();
        }

        private System.Windows.Controls.Control GetFirstDbColumnNameControl(string dbColumnName)
        {
            // First throws when no row has this exact name. ValidateUnique passes only names taken
            // from this list, so a match exists.
            MatchingDbColumn matchingColumn = MatchingColumns.First(b => b.DbColumnName == dbColumnName);
            return WpfUtil.FindItemControl<MissableItemComboBox>(ctlMatchingColumns, matchingColumn, CommonConstants.DbColumnName, false);
        }

        public void InitializeDefaultValues()
        {
            // If either list is empty, the existing rows are left untouched.
            if (!CollectionUtil.IsListNullOrEmpty(DbColumnNames) && !CollectionUtil.IsListNullOrEmpty(ColumnNames))
            {
                MatchingColumns = InitializeMatchingColumns(DbColumnNames, ColumnNames);

                SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// Checks run in this order: the list is not empty, then each row's database column, then
        /// each row's source, then uniqueness on both sides. beforeMessageCallback runs before any
        /// error message is shown.
        /// </summary>
        public bool Validate(Action beforeMessageCallback = null)
        {
            if (CollectionUtil.IsListNullOrEmpty(MatchingColumns))
            {
                beforeMessageCallback?.Invoke();

                btnAdd.Focus();
                MessageDialogs.ShowError(Localizer.Localize("The destination database matching fields are empty."), this);
                return false;
            }

            // Rows are checked in display order, so the first failing row gets focus.
            foreach (MatchingDbColumn matchingColumn in ctlMatchingColumns.Items)
            {
                string dbColumnName = matchingColumn.DbColumnName;

                if (string.IsNullOrWhiteSpace(dbColumnName))
                {
                    beforeMessageCallback?.Invoke();

                    WpfHelpers.SetFocusOnFirstAccessibleControl(ctlMatchingColumns, matchingColumn, CommonConstants.DbColumnName);
                    MessageDialogs.ShowError(Localizer.Localize("A destination database matching field is blank."), this);
                    return false;
                }

                Views.ParameterEditor2 txtColumnNameOrValue = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlMatchingColumns, matchingColumn, CommonConstants.ColumnNameOrValue, true);

                // ValidateValue is consulted only when the row has no value. It shows its own
                // message and returns false when the value fails.
                if (!matchingColumn.ColumnNameOrValue.HasValue &&
                    !txtColumnNameOrValue.ValidateValue(Localizer.Localize("A matching field or constant value is required."), beforeMessageCallback))
                {
                    return false;
                }
            }

            // == Check for duplicates in DatabaseFieldName field
            if (!ValidationHelper.ValidateUnique(MatchingColumns.Select(b => b.DbColumnName).ToList(), GetFirstDbColumnNameControl,
                                    Localizer.Localize("Duplicate edit fields are now specified. Please enter distinct database edit fields."),
                                    "Duplicate edit fields have been specified.",
                                    null))
            {
                return false;
            }

            // == Check for duplicates in ColumnName field
            if (!ValidationHelper.ValidateUnique(MatchingColumns.Where(b => b.ColumnNameOrValue.Type != TypifiedTextType.Constant)
                                                         .Select(b => b.ColumnNameOrValue.Value).ToList(),
                                    name => WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlMatchingColumns, MatchingColumns.First(b => b.ColumnNameOrValue.Value == name), CommonConstants.ColumnNameOrValue, true),
                                    Localizer.Localize("Duplicate edit source columns are now specified. Please enter distinct edit source columns."),
                                    "Duplicate edit source columns have been specified.",
                                    null))
            {
                return false;
            }

            return true;
        }

        public MatchingDbColumnCollection MatchingColumns
        {
            get { return (MatchingDbColumnCollection)ctlMatchingColumns.ItemsSource; }
            set
            {
                // Unlike a rebind through null, assigning the same instance again leaves the rows
                // as they are. Refresh is available for that.
                ctlMatchingColumns.ItemsSource = value;

                SetAvailabilityOfControls();
            }
        }

        public void Refresh()
        {
            WpfUtil.RefreshItemsControl(ctlMatchingColumns);
        }

        public event EventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public static MatchingDbColumnCollection InitializeMatchingColumns(List<string> list1, List<string> list2)
        {
            // The result is never null; it is empty when either list is empty or null.
            MatchingDbColumnCollection results = [];

            if (!CollectionUtil.IsListNullOrEmpty(list1) && !CollectionUtil.IsListNullOrEmpty(list2))
            {
                // Pairs come back as Name1 from list1 and Name2 from list2.
                // InitializeDefaultValues passes database columns as list1, so Name1 becomes the
                // database column and Name2 the source name.
                NamePairCollection initializedMatchingColumns = MorphUtil.InitializeMatchingColumns(list1, list2);

                foreach (NamePair nameMap in initializedMatchingColumns)
                    results.Add(new MatchingDbColumn(nameMap.Name1, nameMap.Name2));
            }

            return results;
        }
    }
}
