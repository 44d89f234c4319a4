/*
 * Lets the user pick which dataset columns go into a Power BI export and which Power BI type each
 * one gets. Initialize builds an observable list of ColumnItem rows from the saved export columns
 * and the dataset metadata. For a calculated dataset it shows every dataset field as a check box
 * with a type combo box; otherwise it switches to limited mode, where the saved columns can only
 * be removed from a list box. Refresh copies item state into the generated check boxes and combo
 * boxes while _suppressDataChanged is set, so the control's own handlers ignore those writes. User
 * edits raise DataChanged, and callers read the result through Columns or SelectedColumnNames.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Wpf.Common.Utils;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for ExportPowerBiColumnsControl.xaml.
    /// </summary>
    internal partial class ExportPowerBiColumnsControl : UserControl
    {
        #region ctor

        public ExportPowerBiColumnsControl()
        {
            InitializeComponent();

            // Check boxes and combo boxes exist only after the ItemsControl generates its
            // containers, so Refresh runs again each time generation completes.
            this.ctlItems.ItemContainerGenerator.StatusChanged += new EventHandler(this.ctlItems_ItemContainerGenerator_StatusChanged);
        }

        #endregion
        #region event

        /// <summary>
        /// Occurs when the data contained in the control changes
        /// </summary>
        public event EventHandler? DataChanged;

        /// <summary>
        /// Raises the DataChanged event
        /// </summary>
        /// <param name="e">Event args</param>
        protected virtual void OnDataChanged(EventArgs e)
        {
            if (this.DataChanged != null)
            {
                this.DataChanged(this, e);
            }
        }

        #endregion
        #region methods

        /// <summary>
        /// Initialize the control
        /// </summary>
        public void Initialize(ExportPowerBiColumnCollection exportColumns, MetaDataset metaDataset)
        {
            // Clear leaves _items as a fresh empty collection, which is why the later `_items!`
            // accesses are non-null.
            this.Clear();

            _metaDataset = metaDataset;

            if (MetaDataset.IsCalculated(metaDataset))
            {
                var dsColNames = metaDataset.Dataset.FieldNames.ToList();

                // The loop index is stored as the item's column order; the type detector later
                // uses it to find that field in the dataset.
                for (int i = 0; i <= dsColNames.Count - 1; i++)
                {
                    bool selected = exportColumns.Contains(dsColNames[i]);

                    PowerBiColumnType? type = null;

                    if (selected)
                    {
                        // A column that was already exported keeps its saved type; unselected
                        // columns start without a type.
                        type = exportColumns[dsColNames[i]].Type;
                    }

                    var item = new ColumnItem(dsColNames[i], selected, false, type, i);

                    _items!.Add(item);
                }

                // Saved export columns whose names are no longer dataset fields are appended as
                // selected rows with order -1 and true as the third constructor argument, so saved
                // choices are not lost.
                var dsColNamesHashset = new HashSet<string>(dsColNames);

                foreach (var exportCol in exportColumns)
                {
                    if (!dsColNamesHashset.Contains(exportCol.Name))
                    {
                        var item = new ColumnItem(exportCol.Name, true, true, exportCol.Type, -1);

                        _items!.Add(item);
                    }
                }

                this.ctlItems.ItemsSource = _items;
                // The panel may not exist yet at this point, in which case Refresh returns and the
                // StatusChanged handler fills the rows later.
                this.Refresh();
                this.LimitedMode = false;
            }
            else
            {
                foreach (var col in exportColumns)
                {
                    var item = new ColumnItem(col.Name, true, false, col.Type, -1);

                    _items!.Add(item);
                }

                this.lstItems.ItemsSource = _items;

                this.SetRemoveButtonAvailability();

                this.LimitedMode = true;
            }
        }

        /// <summary>
        /// Starts a new empty item list and binds it, dropping any earlier rows.
        /// </summary>
        public void Clear()
        {
            _items = new ObservableCollection<ColumnItem>();

            this.ctlItems.ItemsSource = _items;

            this.Refresh();
        }

        public void Refresh()
        {
            if (this.ctlItems.ItemsSource == null)
            {
                return;
            }

            // Only containers realized by the virtualizing panel are visited; rows generated later
            // are updated when StatusChanged triggers another Refresh.
            var pnl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.ctlItems);

            if (pnl == null)
            {
                return;
            }

            // Setting IsChecked and initializing a combo box fire their change events, and this
            // flag makes those handlers return instead of treating the writes as user edits.
            _suppressDataChanged = true;

            foreach (ContentPresenter cp in pnl.Children)
            {
                var chk = WpfUtil.FindFirstVisualChild<CheckBox>(cp);

                if (chk != null)
                {
                    var col = chk.Tag as ColumnItem;

                    if (col != null)
                    {
                        chk.IsChecked = col.IsSelected;

                        if (col.IsSelected)
                        {
                            var cbo = WpfUtil.FindFirstVisualChild<EnumComboBox>(cp);

                            if (cbo != null)
                            {
                                // Combo boxes are filled only for selected rows, which assumes
                                // that a selected item already has a type from the saved export or
                                // from SetDefaultColumnType.
                                cbo.Initialize(col.GetPowerBiColumnType()!.Value, null);
                            }
                        }
                    }
                }
            }

            _suppressDataChanged = false;
        }

        /// <summary>
        /// Fills in a detected type only when the item has none, so a type the user picked is kept.
        /// Missing columns are skipped because they have no dataset field to inspect.
        /// </summary>
        private void SetDefaultColumnType(ColumnItem item)
        {
            if (!item.IsMissing)
            {
                if (!item.GetPowerBiColumnType().HasValue)
                {
                    item.SetPowerBiColumnType(PowerBiFieldTypeDetector.DetectFieldType(_metaDataset!.Dataset, item.GetColumnOrder()));
                }
            }
        }

        private void ctlItems_ItemContainerGenerator_StatusChanged(object? sender, EventArgs e)
        {
            if (this.ctlItems.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Limited mode has no export check boxes to act on, and the suppress flag filters out
        /// writes made by Refresh.
        /// </summary>
        private void chkIsSelected_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (_limitedMode || _suppressDataChanged)
            {
                return;
            }

            var item = (ColumnItem)((CheckBox)sender).Tag;

            this.SetDefaultColumnType(item);

            // Refresh writes item.IsSelected back into the check box and sets up the combo box for
            // a newly selected row with its default type.
            this.Refresh();

            this.OnDataChanged(EventArgs.Empty);
        }

        private void cboType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_suppressDataChanged)
            {
                return;
            }

            var cbo = (EnumComboBox)sender;

            var itemSource = (ColumnItem)cbo.Tag;

            // Stores the user's choice on the item that the combo box carries in its Tag.
            itemSource.SetPowerBiColumnType(cbo.SelectedEnumValue<PowerBiColumnType>());

            this.OnDataChanged(EventArgs.Empty);
        }

        private void lnkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAll();
        }

        private void lnkUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            this.UnselectAll();
        }

        private void lnkAuto_Click(object sender, RoutedEventArgs e)
        {
            this.AutodetectTypes();
        }

        private void lstItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SetRemoveButtonAvailability();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (_items == null)
            {
                return;
            }

            // The current index is saved before removal so that a nearby row can be selected again
            // afterwards.
            var index = this.lstItems.SelectedIndex;

            // The selection is copied to a list first, because removing items from _items changes
            // lstItems.SelectedItems.
            var selectedItems = this.lstItems.SelectedItems.Cast<ColumnItem>().ToList();

            for (int i = selectedItems.Count - 1; i >= 0; i--)
            {
                _items.Remove(selectedItems[i]);
            }

            // Clamps the old index to the new last row. For example, with five rows and index 4
            // removed, four rows remain, and since 4 > 3 row 3 is selected. An emptied list gives
            // -1, which selects nothing.
            this.lstItems.SelectedIndex = (index <= this.lstItems.Items.Count - 1 ? index : this.lstItems.Items.Count - 1);

            this.OnDataChanged(EventArgs.Empty);
        }

        private void SetRemoveButtonAvailability()
        {
            this.btnRemove.IsEnabled = (this.lstItems.SelectedItems.Count > 0);
        }

        private void SelectAll()
        {
            // The flag stays set through the bulk update, so DataChanged is raised only once, at
            // the end.
            _suppressDataChanged = true;

            if (_limitedMode)
            {
                // In limited mode this selects the list box rows for removal; it does not change
                // which columns are exported.
                this.lstItems.SelectAll();
            }
            else
            {
                if (_items != null)
                {
                    foreach (ColumnItem item in _items)
                    {
                        if (!item.IsSelected)
                        {
                            item.IsSelected = true;

                            this.SetDefaultColumnType(item);
                        }
                    }

                    this.Refresh();
                }
            }

            _suppressDataChanged = false;

            this.OnDataChanged(EventArgs.Empty);
        }

        private void UnselectAll()
        {
            _suppressDataChanged = true;

            if (_limitedMode)
            {
                this.lstItems.UnselectAll();
            }
            else
            {
                if (_items != null)
                {
                    foreach (ColumnItem item in _items)
                    {
                        // Types are left on the items, so a row that is selected again shows its
                        // earlier type.
                        item.IsSelected = false;
                    }

                    this.Refresh();
                }
            }

            _suppressDataChanged = false;

            this.OnDataChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Unlike SetDefaultColumnType, this overwrites the types of all selected dataset columns,
        /// including ones the user chose. Missing columns keep their saved type.
        /// </summary>
        public void AutodetectTypes()
        {
            if (_items != null)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    if (_items[i].IsSelected && !_items[i].IsMissing)
                    {
                        _items[i].SetPowerBiColumnType(PowerBiFieldTypeDetector.DetectFieldType(_metaDataset!.Dataset, _items[i].GetColumnOrder()));
                    }
                }

                this.Refresh();

                this.OnDataChanged(EventArgs.Empty);
            }
        }

        #endregion
        #region properties

        /// <summary>
        /// Gets the selected columns.
        /// </summary>
        public ExportPowerBiColumnCollection Columns
        {
            get
            {
                // Builds a new collection from the selected rows on every read, so later edits in
                // the control do not affect an instance a caller has already taken.
                ExportPowerBiColumnCollection cols = new ExportPowerBiColumnCollection();

                if (!CollectionUtil.IsListNullOrEmpty(_items))
                {
                    foreach (ColumnItem item in _items!)
                    {
                        if (item.IsSelected)
                        {
                            cols.Add(new ExportPowerBiColumn(item.ColumnName, item.GetPowerBiColumnType()!.Value));
                        }
                    }
                }

                return cols;
            }
        }

        /// <summary>
        /// Returns only the names of selected rows, without their types; a new set is built on each
        /// read.
        /// </summary>
        public HashSet<string> SelectedColumnNames
        {
            get
            {
                HashSet<string> selectedColNames = new HashSet<string>();

                if (!CollectionUtil.IsListNullOrEmpty(_items))
                {
                    foreach (ColumnItem item in _items!)
                    {
                        if (item.IsSelected)
                        {
                            selectedColNames.Add(item.ColumnName);
                        }
                    }
                }

                return selectedColNames;
            }
        }

        /// <summary>
        /// Requires _items to be set by Initialize or Clear. Names not present in the list are
        /// ignored, and each newly selected dataset column gets a detected type if it has none.
        /// </summary>
        public void SelectColumns(HashSet<string> selectedColumnNames)
        {
            foreach (ColumnItem item in _items!)
            {
                if (selectedColumnNames.Contains(item.ColumnName))
                {
                    item.IsSelected = true;

                    this.SetDefaultColumnType(item);
                }
                else
                {
                    item.IsSelected = false;
                }
            }

            this.OnDataChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets the LimitedMode property, which determines whether the control should use the restricted-functionality mode.
        /// </summary>
        public bool LimitedMode
        {
            get
            {
                return _limitedMode;
            }
            set
            {
                _limitedMode = value;

                // The normal panel and the auto-detect link are shown only outside limited mode,
                // and the limited panel only inside it.
                WpfUtil.SetVisibility(_limitedMode == false, this.bdrNormal, this.lnkAuto);

                WpfUtil.SetVisibility(_limitedMode == true, this.pnlLimited);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Resolves a string through the shared Localizer, with this control as the lookup context.
        /// </summary>
        private string Localize(string str)
        {
            return Morph.CSContracts.Localization.Localizer.Localize(this, str);
        }

        #endregion

        /// <summary>
        /// Set while Refresh or a bulk selection writes to the UI, so the change handlers can tell
        /// those writes apart from user input.
        /// </summary>
        private bool _suppressDataChanged = false;
        /// <summary>
        /// Kept from Initialize so that type detection can read the dataset later.
        /// </summary>
        private MetaDataset? _metaDataset = null;
        /// <summary>
        /// Shared by both modes; ctlItems or lstItems is bound to this same instance.
        /// </summary>
        private ObservableCollection<ColumnItem>? _items = null;
        private bool _limitedMode = false;
    }
}
