/*
 * Lets the user pick which dataset columns go into a Power BI export and set each one's column
 * type, then hands the choice back as an ExportPowerBiColumnCollection. LoadColumns fills one
 * shared observable list of ColumnRow objects. For a calculated dataset it shows every dataset
 * field with a checkbox and a type combo box, and appends saved columns the dataset no longer has
 * as missing rows. For any other dataset it shows only the saved columns in a read-only list where
 * rows can be removed. The checkbox and combo handlers edit the rows, SyncRowControls pushes row
 * state back into the generated item visuals, and the _updatingCheckBoxes flag keeps those pushes
 * from re-entering the handlers.
 */
namespace App.Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.Controls;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ExportPowerBiColumnsControl.xaml
    /// </summary>
    internal sealed partial class ColumnMappingControl : UserControl
    {
        /// <summary>
        /// Set while code writes IsChecked or initializes combo boxes, so chkField_Changed and
        /// cboPowerBiType_Changed ignore the events those writes fire instead of treating them as
        /// user edits.
        /// </summary>
        private bool _updatingCheckBoxes = false;
        private MetaDataset _metaDataSet = null;
        private ObservableCollection<ColumnRow> _powerBiFields = null;
        /// <summary>
        /// True in simple mode, where the read-only list is shown; chkField_Changed then returns at
        /// once, and select all or none act on the list's selection instead of the rows.
        /// </summary>
        private bool _powerBiManaged = false;

        public ColumnMappingControl()
        {
            InitializeComponent();
            // The list generates item containers lazily, so checkboxes exist only after
            // generation; syncing on ContainersGenerated gives newly realized rows their state.
            this.lstFields.ItemContainerGenerator.StatusChanged += this._itemGenerator_StatusChanged;
        }

        public void LoadColumns(
            ExportPowerBiColumnCollection exportMetaDataset,
            MetaDataset metaDataset)
        {
            // Starts from a new empty collection so rows from a previous load do not carry over.
            this.ResetColumns();
            this._metaDataSet = metaDataset;
            if (MetaDataset.IsCalculated(metaDataset))
            {
                List<string> fieldNames = metaDataset.Dataset.FieldNames.ToList();
                // Index i records each field's position in the dataset; the missing rows added
                // below get -1 because they have no position.
                for (int i = 0; i <= fieldNames.Count - 1; i++)
                {
                    bool isSelected = exportMetaDataset.Contains(fieldNames[i]);
                    PowerBiColumnType? powerBiFieldType = null;
                    if (isSelected)
                    {
                        // Only selected fields keep their saved type; unselected ones start with
                        // no type, which UpdateFieldType fills in by detection when the user ticks
                        // them.
                        powerBiFieldType = exportMetaDataset[fieldNames[i]].Type;
                    }
                    this._powerBiFields.Add(
                        new ColumnRow(fieldNames[i], isSelected, false, powerBiFieldType, i));
                }

                // add missing fields:
                var set = new HashSet<string>(fieldNames);
                // Saved columns whose names are not among the dataset fields are kept as selected
                // rows flagged missing, so GetExportColumns still returns them; e.g. fields {A, B}
                // and saved {B, C} give rows A, B (selected) and a missing C.
                foreach (var col in exportMetaDataset)
                {
                    if (!set.Contains(col.Name))
                    {
                        this._powerBiFields.Add(
                            new ColumnRow(col.Name, true, true, col.Type, -1));
                    }
                }

                this.lstFields.ItemsSource = this._powerBiFields;
                // Containers may already exist, so state is pushed now rather than only waiting
                // for the generator event.
                this.SyncRowControls();
                this.SetSimpleMode(false);
            }
            else
            {
                // Only the saved columns are listed here, all selected and none missing, in the
                // read-only list where they can be removed.
                foreach (ExportPowerBiColumn exportField in exportMetaDataset)
                {
                    this._powerBiFields.Add(
                        new ColumnRow(exportField.Name, true, false, exportField.Type, -1));
                }
                this.lstFieldsReadOnly.ItemsSource = this._powerBiFields;
                // Disables Remove while nothing is selected.
                this.UpdateFieldTypeOnSelection();
                this.SetSimpleMode(true);
            }
        }

        public void ResetColumns()
        {
            // The list is rebound at once so the view and _powerBiFields always refer to the same
            // collection.
            this._powerBiFields = new ObservableCollection<ColumnRow>();
            this.lstFields.ItemsSource = this._powerBiFields;
            this.SyncRowControls();
        }

        public void SyncRowControls()
        {
            if (this.lstFields.ItemsSource == null)
            {
                return;
            }

            // Only realized rows are visited: the panel's children are the ContentPresenters
            // generated so far, and rows realized later are synced by the StatusChanged handler.
            VirtualizingStackPanel panel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.lstFields);
            if (panel == null)
            {
                return;
            }

            // Without this flag each IsChecked write or combo initialization below would be
            // handled as a user edit and raise changed again.
            this._updatingCheckBoxes = true;
            foreach (object child in panel.Children)
            {
                CheckBox checkbox = WpfUtil.FindFirstVisualChild<CheckBox>((ContentPresenter)child);
                if (checkbox == null)
                {
                    continue;
                }

                // The checkbox's Tag carries its ColumnRow; rows without one are skipped.
                ColumnRow record = checkbox.Tag as ColumnRow;
                if (record == null)
                {
                    continue;
                }

                checkbox.IsChecked = record.IsSelected;
                // The combo box is initialized only for selected rows, which by now should carry a
                // type from the saved column or from UpdateFieldType, since .Value is read.
                if (record.IsSelected)
                {
                    EnumComboBox comboBox = WpfUtil.FindFirstVisualChild<EnumComboBox>(
                        (ContentPresenter)child);
                    if (comboBox != null)
                    {
                        comboBox.Initialize(record.GetPowerBiType().Value);
                    }
                }
            }

            this._updatingCheckBoxes = false;
        }

        public bool ValidateHasColumns()
        {
            // Fails when no row is selected, that is, when GetExportColumns returns an empty
            // collection; focus moves to this control before the error dialog is shown.
            if (CollectionUtil.IsListNullOrEmpty(this.GetExportColumns()))
            {
                this.Focus();
                MessageDialogs.ShowError(this.LocalizeText(Strings.ExportPowerBiFieldsDialog_NoMetaDataItemsSelected), this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Detects a type only when the row has none, so a type chosen by the user or loaded from
        /// the saved export is kept; missing rows are skipped because their column is not in the
        /// dataset to inspect.
        /// </summary>
        private void UpdateFieldType(ColumnRow field)
        {
            if (!field.IsMissing)
            {
                if (!field.GetPowerBiType().HasValue)
                {
                    field.SetPowerBiType(PowerBiFieldTypeDetector.DetectFieldType(
                        this._metaDataSet.Dataset,
                        field.GetSourceColumnName()));
                }
            }
        }

        private void _itemGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (this.lstFields.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                this.SyncRowControls();
            }
        }

        private void chkField_Changed(object sender, RoutedEventArgs e)
        {
            if (this._powerBiManaged || this._updatingCheckBoxes)
            {
                return;
            }

            ColumnRow field = (ColumnRow)((CheckBox)sender).Tag;
            field.IsSelected = ((CheckBox)sender).IsChecked == true;
            // A newly ticked row gets a detected type if it has none, and SyncRowControls then
            // shows that type in the row's combo box.
            this.UpdateFieldType(field);
            this.SyncRowControls();

            // tell application that the form has changed:
            this.RaiseChanged(EventArgs.Empty);
        }

        private void cboPowerBiType_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Skipped while SyncRowControls initializes combo boxes, so that initialization
            // neither rewrites row types nor raises changed.
            if (!this._updatingCheckBoxes)
            {
                EnumComboBox comboBox = (EnumComboBox)sender;
                ColumnRow field = (ColumnRow)comboBox.Tag;
                field.SetPowerBiType(comboBox.SelectedEnumValue<PowerBiColumnType>());

                // tell application that the form has changed:
                this.RaiseChanged(EventArgs.Empty);
            }
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAllFields();
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            this.SelectNoFields();
        }

        private void btnSelectNumbers_Click(object sender, RoutedEventArgs e)
        {
            this.DetectAllColumnTypes();
        }

        private void lstFieldsReadOnly_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.UpdateFieldTypeOnSelection();
        }

        private void btnRemove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this._powerBiFields == null)
            {
                return;
            }

            // The first selected index is kept so the selection stays at the same position after
            // removal, clamped to the last item; e.g. removing the last two of five items selected
            // from index 3 leaves three items, so 3 is clamped to 2. An emptied list gives -1,
            // which clears the selection.
            int index = this.lstFieldsReadOnly.SelectedIndex;
            // Copied to a list first because removing rows from _powerBiFields changes
            // SelectedItems while the loop runs.
            var fieldsToRemove = this.lstFieldsReadOnly.SelectedItems.Cast<ColumnRow>().ToList();
            for (int i = fieldsToRemove.Count - 1; i >= 0; i--)
            {
                this._powerBiFields.Remove(fieldsToRemove[i]);
            }
            this.lstFieldsReadOnly.SelectedIndex = index <= this.lstFieldsReadOnly.Items.Count - 1 ? index : this.lstFieldsReadOnly.Items.Count - 1;

            // tell application that the form has changed:
            this.RaiseChanged(EventArgs.Empty);
        }

        private void UpdateFieldTypeOnSelection()
        {
            this.btnRemove.IsEnabled = this.lstFieldsReadOnly.SelectedItems.Count > 0;
        }

        private void SelectAllFields()
        {
            // Held for the whole operation so the selection and checkbox changes made here do not
            // reach the per-row handlers.
            this._updatingCheckBoxes = true;

            if (this._powerBiManaged)
            {
                this.lstFieldsReadOnly.SelectAll();
            }
            else if (this._powerBiFields != null)
            {
                foreach (ColumnRow field in this._powerBiFields)
                {
                    // Only rows that were unselected get type detection, so rows that were already
                    // selected keep their types.
                    if (!field.IsSelected)
                    {
                        field.IsSelected = true;
                        this.UpdateFieldType(field);
                    }
                }
                this.SyncRowControls();
            }

            this._updatingCheckBoxes = false;

            // tell application that the form has changed:
            this.RaiseChanged(EventArgs.Empty);
        }

        private void SelectNoFields()
        {
            this._updatingCheckBoxes = true;

            if (this._powerBiManaged)
            {
                this.lstFieldsReadOnly.UnselectAll();
            }
            else if (this._powerBiFields != null)
            {
                foreach (ColumnRow field in this._powerBiFields)
                {
                    // Types are left on the rows, so ticking a row again restores its previous
                    // type instead of detecting a new one.
                    field.IsSelected = false;
                }
                this.SyncRowControls();
            }

            this._updatingCheckBoxes = false;

            // tell application that the form has changed:
            this.RaiseChanged(EventArgs.Empty);
        }

        public void DetectAllColumnTypes()
        {
            if (this._powerBiFields != null)
            {
                // Unlike UpdateFieldType, this overwrites the type of every selected, non-missing
                // row with a fresh detection, replacing types the user chose.
                for (int i = 0; i <= this._powerBiFields.Count - 1; i++)
                {
                    if (this._powerBiFields[i].IsSelected)
                    {
                        if (!this._powerBiFields[i].IsMissing)
                        {
                            this._powerBiFields[i].SetPowerBiType(
                                PowerBiFieldTypeDetector.DetectFieldType(
                                    this._metaDataSet.Dataset,
                                    this._powerBiFields[i].GetSourceColumnName()));
                        }
                    }
                }
                this.SyncRowControls();

                // tell application that the form has changed:
                this.RaiseChanged(EventArgs.Empty);
            }
        }

        public ExportPowerBiColumnCollection GetExportColumns()
        {
            ExportPowerBiColumnCollection fields = new ExportPowerBiColumnCollection();
            if (!CollectionUtil.IsListNullOrEmpty(this._powerBiFields))
            {
                foreach (ColumnRow field in this._powerBiFields)
                {
                    // Rows come out in list order, dataset fields first and missing rows after; a
                    // selected row must have a type because .Value is read.
                    if (field.IsSelected)
                    {
                        fields.Add(new ExportPowerBiColumn(field.ColumnName, field.GetPowerBiType().Value));
                    }
                }
            }
            return fields;
        }

        public HashSet<string> GetSelectedColumnNames()
        {
            HashSet<string> fields = new HashSet<string>();
            if (!CollectionUtil.IsListNullOrEmpty(this._powerBiFields))
            {
                foreach (ColumnRow field in this._powerBiFields)
                {
                    if (field.IsSelected)
                    {
                        fields.Add(field.ColumnName);
                    }
                }
            }
            return fields;
        }

        public void SetSelectedColumnNames(HashSet<string> calculatedFields)
        {
            // Selects exactly the rows whose names are in the set and clears all others; newly
            // selected rows get a detected type only if they have none.
            foreach (ColumnRow field in this._powerBiFields)
            {
                if (calculatedFields.Contains(field.ColumnName))
                {
                    field.IsSelected = true;
                    this.UpdateFieldType(field);
                }
                else
                {
                    field.IsSelected = false;
                }
            }

            // tell application that the form has changed:
            this.RaiseChanged(EventArgs.Empty);
        }

        public bool IsSimpleMode()
        {
            return this._powerBiManaged;
        }

        public void SetSimpleMode(bool value)
        {
            this._powerBiManaged = value;
            // Simple mode hides the main bordered list and the detect-types button and shows the
            // simple panel; the row list itself is not changed.
            WpfUtil.SetVisibility(!this._powerBiManaged, this.MainBorder, this.DetectTypesButton);
            WpfUtil.SetVisibility(this._powerBiManaged, this.SimpleModePanel);
        }

        protected string LocalizeText(string itemKey)
        {
            // Falls back to an empty string when the key has no localized text.
            return Localizer.Localize(this, itemKey) ?? string.Empty;
        }

        private EventHandler _contentChangedHandler = null;

        /// <summary>
        /// Adds the handler without a lock: the combined delegate is stored only if the field still
        /// holds the delegate it was built from, otherwise the loop retries with the newer value,
        /// so concurrent add and remove calls cannot drop each other's handlers.
        /// </summary>
        public void AddChangedHandler(EventHandler handler)
        {
            EventHandler initialHandler;
            EventHandler observedHandler = this._contentChangedHandler;
            do
            {
                initialHandler = observedHandler;
                EventHandler newHandler = (EventHandler)Delegate.Combine(initialHandler, handler);
                observedHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                    ref this._contentChangedHandler, newHandler, initialHandler);
            }
            while ((object)observedHandler != (object)initialHandler);
        }

        /// <summary>
        /// Same compare-and-swap retry as AddChangedHandler, using Delegate.Remove; removing a
        /// handler that is not registered leaves the delegate as it was.
        /// </summary>
        public void RemoveChangedHandler(EventHandler handler)
        {
            EventHandler initialHandler;
            EventHandler observedHandler = this._contentChangedHandler;
            do
            {
                initialHandler = observedHandler;
                EventHandler newHandler = (EventHandler)Delegate.Remove(initialHandler, handler);
                observedHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                    ref this._contentChangedHandler, newHandler, initialHandler);
            }
            while ((object)observedHandler != (object)initialHandler);
        }

        protected void RaiseChanged(EventArgs e)
        {
            if (this._contentChangedHandler != null)
            {
                this._contentChangedHandler(this, e);
            }
        }
    }
}
