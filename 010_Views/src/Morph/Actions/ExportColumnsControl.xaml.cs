using Morph.CSContracts;
using Morph.CSContracts.Actions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.DataServices;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Actions
{
    internal partial class ExportColumnsControl : UserControl
    {
        #region Private Data Members

        private bool					_suppressDataChanged = false;
        private MetaDataset				_metaDataset = null;
        private ObservableCollection<ColumnTypeItem> _items = null;
        private bool					_limitedMode = false;
        #endregion

        #region Constructors

        public ExportColumnsControl()
        {
            InitializeComponent();

            // Handle the item generator status changed event.
            ctlItems.ItemContainerGenerator.StatusChanged += new EventHandler(
                ctlItems_ItemContainerGenerator_StatusChanged);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Populates the set of ExportColumns for ExportColumnsControl to
        /// manage.
        /// </summary>
        /// <param name="exportColumns">Starting export columns.</param>
        /// <param name="metaDataset">The metadataset for which to
        /// manage export columns.</param>
        public void Initialize(ExportColumnCollection exportColumns,
            MetaDataset metaDataset)
        {
            // Remove old items.
            Clear();

            // Save arguments.
            _metaDataset = metaDataset;

            if (MetaDataset.IsCalculated( metaDataset))
            {
                // Add a control item to the display for each name in the metaDataset.
                List<string> names = metaDataset.Dataset.FieldNames.ToList();
                for (int i = 0; i <= names.Count - 1; i++)
                {
                    // Only columns already in the export list start selected, and only they carry
                    // a stored type; the rest start with a null type.
                    bool isSelected = exportColumns.Contains(names[i]);
                    ColumnType? type = null;
                    if (isSelected)
                        type = exportColumns[names[i]].Type;
                    // The loop index is the column's position in the dataset, used later to ask
                    // the dataset for a suggested type.
                    _items.Add(new ColumnTypeItem(names[i],
                        isSelected, false, type, i));
                }

                //// Determine the set of column names in exportColumns that don't
                //// come from metaDataset and add them in control items.

                // Convert dataset.FieldNames to a hash set for fast lookup.
                HashSet<string> fieldNames = new HashSet<string>(
                    metaDataset.Dataset.FieldNames);

                // Check each name in the set of ExportColumnsCollection items.
                foreach (ExportColumn column in exportColumns)
                {
                    if (!fieldNames.Contains(column.Name))
                    {
                        // Columns already in the export list but absent from the dataset are kept
                        // selected and flagged as missing, with position -1, so they are still
                        // exported and never get a suggested type.
                        _items.Add(new ColumnTypeItem(column.Name,
                            true, true, column.Type, -1));
                    }
                }

                // Update the control.
                ctlItems.ItemsSource = _items;
                Refresh();

                // Set 'normal' display mode.
                LimitedMode = false;
            }
            else
            {
                // No metadataset was specified so we can't offer the normal
                // selection mode.  Only offer removal of columns.  First add
                // names from exportColumns.
                foreach (ExportColumn column in exportColumns)
                {
                    // Without a calculated metadataset no item is flagged missing, since there are
                    // no field names to compare against.
                    _items.Add(new ColumnTypeItem(column.Name,
                        true, false, column.Type, -1));
                }

                // Update the control.
                lstItems.ItemsSource = _items;
                SetRemoveButtonAvailability();

                // Set limited display mode.
                LimitedMode = true;
            }
        }

        /// <summary>
        /// Resets the control in preparation for a subsequent call to
        /// Initialize.
        /// </summary>
        public void Clear()
        {
            // New ObservableCollection.
            _items = new ObservableCollection<ColumnTypeItem>();

            // Update the control.
            this.ctlItems.ItemsSource = _items;
            Refresh();
        }

        /// <summary>
        /// Refresh all items in the control.
        /// </summary>
        public void Refresh()
        {
            // Make sure the control has been initialized.
            if (ctlItems.ItemsSource == null)
                return;

            // Get a reference to the stack panel we will be iterating through.
            VirtualizingStackPanel stackPanel =
                Morph.Wpf.Common.Utils.WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(ctlItems);
            // Before the panel is realized there are no containers to update; the StatusChanged
            // handler calls Refresh again once containers are generated.
            if (stackPanel == null)
                return;

            // Turn on suppression flag.
            _suppressDataChanged = true;

            // Iterate through the StackPanel's children requesting that they
            // refresh.
            System.Collections.IEnumerator enumerator =
                    stackPanel.Children.GetEnumerator();
            CheckBox chk;
            ColumnTypeItem item;
            // Only realized containers are children of the VirtualizingStackPanel, so items
            // scrolled out of view are not touched here; they pick up their state when their
            // containers are generated.
            while (enumerator.MoveNext())
            {
                // Get the CheckBox.
                chk = Morph.Wpf.Common.Utils.WpfUtil.FindFirstVisualChild<CheckBox>((ContentPresenter)
                    (enumerator.Current));
                if (chk != null)
                {
                    // Hack to work around data binding error appearing in the debug
                    // output window.
                    item = chk.Tag as ColumnTypeItem;
                    if (item != null)
                    {
                        chk.IsChecked = item.IsSelected;

                        // Handle cases where the user had previously selected a type,
                        // and then changed the item's IsSelected to false.  This causes
                        // the type to be set to null, but the control won't be aware
                        // of it, so we fix that here.
                        ToggleGroup tsType = WpfUtil.FindFirstVisualChild<ToggleGroup>((ContentPresenter)enumerator.Current);
                        if (tsType != null)
                        {
                            // A null or Ignore type is shown as Text, so the toggle always has a
                            // valid index; the item's stored type is not changed here, only the
                            // toggle's display.
                            tsType.SelectedIndex = (int)(item.GetColumnType() == null || item.GetColumnType() == ColumnType.Ignore ? ColumnType.Text : item.GetColumnType());
                        }
                    }
                }
            }

            // Turn off suppression flag.
            _suppressDataChanged = false;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only fills in a type when the item is not missing and has none yet, so a type the user
        /// chose is never overwritten.
        /// </summary>
        private void SetDefaultColumnType(ColumnTypeItem item)
        {
            // See if there is an existing column for this name.
            if (!item.IsMissing )
            {
                // See if the user determined the type yet for this column.
                if (item.GetColumnType() == null)
                {
                    // If not, provide a suggestion.
                    item.SetColumnType(Morph.FSContracts.TypeDetector.SuggestColumnType(_metaDataset.Dataset.Fields[item.GetPosition()]));
                }
            }
        }

        private void ctlItems_ItemContainerGenerator_StatusChanged(object sender,
            EventArgs e)
        {
            // See if the status is 'ContainersGenerated', in which case
            // we can go grab the TypeSelectors and set their visibility
            // accordingly.
            if (ctlItems.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                Refresh();
        }

        /// <summary>
        /// Event handler that occurs when a check box's IsChecked property
        /// value changes.
        /// </summary>
        private void chkIsSelected_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // If in limited mode, or the _suppressDataChanged flag was set
            // to true, return.
            if (_limitedMode || _suppressDataChanged)
                return;

            // Get reference to item that this CheckBox is tagged with.
            CheckBox Checkbox = (CheckBox)sender;
            ColumnTypeItem item = (ColumnTypeItem)Checkbox.Tag;

            // If the user has not specified a type, set it with MetaDataset
            // information.
            SetDefaultColumnType(item);

            // Update control.
            OnDataChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Event handler that occurs when a TypeSelector's SelectedIndex
        /// value changes.
        /// </summary>
        private void tsType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // If the _suppressDataChanged flag was set to true, return.
            if (_suppressDataChanged)
                return;

            // Get reference to item that this TypeSelector is tagged with.
            ToggleGroup tsType = (ToggleGroup)sender;
            ColumnTypeItem item =
                (ColumnTypeItem)tsType.Tag;

            // Update item.
            item.SetColumnType(
                (ColumnType?)tsType.SelectedIndex);

            // Update control.
            OnDataChanged(EventArgs.Empty);
        }

        private void lnkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            SelectAll();
        }

        private void lnkUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            UnselectAll();
        }

        private void lnkAuto_Click(object sender, RoutedEventArgs e)
        {
            AutodetectTypes();
        }

        #region Limited Mode Support

        private void lstItems_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // Toggle remove button availability.
            SetRemoveButtonAvailability();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (_items == null)
                return;

            // Save the selected index.
            int selectedIndex = lstItems.SelectedIndex;

            // Remove items from _items.
            List<ColumnTypeItem> itemsToRemove =
                (from i in lstItems.SelectedItems.Cast<
                    ColumnTypeItem>() select i).ToList();

            // Items are removed from the end of the snapshot; the snapshot is needed because
            // SelectedItems changes as items leave the collection.
            for (int i = itemsToRemove.Count - 1; i >= 0; i--)
            {
                _items.Remove( itemsToRemove[i] );
            }

            // Set a new selected index.
            lstItems.SelectedIndex =
                selectedIndex <= lstItems.Items.Count - 1 ?
                selectedIndex : lstItems.Items.Count - 1;

            // Update control.
            OnDataChanged(EventArgs.Empty);
        }

        private void SetRemoveButtonAvailability()
        {
            btnRemove.IsEnabled = (lstItems.SelectedItems.Count > 0);
        }

        #endregion

        #endregion

        #region Private Methods

        private void SelectAll()
        {
            // Turn on the suppression flag.
            _suppressDataChanged = true;

            if (_limitedMode)
            {
                // In limited mode, just use ListBox's SelectAll method.
                lstItems.SelectAll();
            }
            else
            {
                // In normal mode, need to turn on IsSelected for each
                // control item, and set the type as appropriate.
                if (_items != null)
                {
                    foreach (ColumnTypeItem item in _items)
                    {
                        // Already selected items are skipped so their existing types are left
                        // alone.
                        if (!item.IsSelected)
                        {
                            // Turn on selected property.
                            item.IsSelected = true;

                            // If no type has been specified for this item
                            // offer a default type based on metadataset.
                            SetDefaultColumnType(item);
                        }
                    }
                    Refresh();
                }
            }

            // Turn off the suppression flag.
            _suppressDataChanged = false;

            // Update control.
            OnDataChanged(EventArgs.Empty);
        }

        private void UnselectAll()
        {
            // Turn on the suppression flag.
            _suppressDataChanged = true;

            // In limited mode this only clears the list selection; items stay in the export list
            // until removed.
            if (_limitedMode)
            {
                // In limited mode, just use ListBox's UnselectAll method.
                lstItems.UnselectAll();
            }
            else
            {
                // In normal mode, need to turn off IsSelected for each
                // control item.
                if (_items != null)
                {
                    foreach (ColumnTypeItem item in _items)
                    {
                        // Per the Refresh comment, deselecting an item clears its type, which is
                        // why Refresh later shows Text for it.
                        item.IsSelected = false;
                    }
                    Refresh();
                }
            }

            // Turn off the suppression flag.
            _suppressDataChanged = false;

            // Update control.
            OnDataChanged(EventArgs.Empty);
        }

        #endregion

        #region Public API

        /// <summary>
        /// Autodetects column types and assigns them to the export columns.
        /// </summary>
        public void AutodetectTypes()
        {
            // If there are items...
            if (_items != null)
            {
                // Iterate through items, updating each one.
                for (int i = 0; i <= _items.Count - 1; i++)
                {
                    // Unlike SetDefaultColumnType, this replaces any type the user set, for every
                    // selected non-missing column.
                    if (_items[i].IsSelected && !_items[i].IsMissing)
                        _items[i].SetColumnType(Morph.FSContracts.TypeDetector.SuggestColumnType(_metaDataset.Dataset.Fields[_items[i].GetPosition()]));
                }

                // Update the control to show the new types.
                Refresh();

                // Update control.
                OnDataChanged(EventArgs.Empty);
            }
        }

        public ExportColumnCollection Columns
        {
            get
            {
                // Create a new collection.
                ExportColumnCollection exportColumns = new ExportColumnCollection();

                // Get IsSelected items from this.CollectionView.  Create
                // an ExportColumn object for each one that is selected.
                if (!CollectionUtil.IsListNullOrEmpty(_items))
                {
                    foreach (ColumnTypeItem item in _items)
                    {
                        if (item.IsSelected)
                        {
                            // Value assumes every selected item has a type; selecting through this
                            // control fills one in, except for missing items, which keep the type
                            // from their export column.
                            exportColumns.Add(new ExportColumn(item.ColumnName,
                                item.GetColumnType().Value));
                        }
                    }
                }

                return exportColumns;
            }
        }

        public HashSet<string> SelectedColumnNames
        {
            get
            {
                // Create a new set.
                HashSet<string> names = new HashSet<string>();

                // Collect all item.Name values that have a IsSelected value
                // of true.
                if (!CollectionUtil.IsListNullOrEmpty(_items))
                {
                    foreach (ColumnTypeItem item in _items)
                    {
                        if (item.IsSelected)
                        {
                            // Names are unique in the set; duplicates in the items collapse to
                            // one.
                            names.Add(item.ColumnName);
                        }
                    }
                }
                return names;
            }
        }

        /// <summary>
        /// Causes ExportColumnsControl to reflect that the columns with
        /// the given names have been selected.
        /// </summary>
        /// <param name="selectedColumnNames">Names of columns
        /// that are selected.</param>
        public void SelectColumns(HashSet<string> selectedColumnNames)
        {
            // Mark items that are selected and unselected.
            foreach (ColumnTypeItem item in _items)
            {
                // Names not in the set are deselected, so this replaces the whole selection rather
                // than adding to it.
                if (selectedColumnNames.Contains(item.ColumnName))
                {
                    item.IsSelected = true;
                    // Unlike SelectAll, no Refresh follows, so realized checkboxes and toggles may
                    // show stale state until the next refresh.
                    SetDefaultColumnType(item);
                }
                else
                    item.IsSelected = false;
            }

            // Update control
            OnDataChanged(EventArgs.Empty);
        }

        #endregion Public API

        #region Custom Events

        /// <summary>
        /// Event that fires when underlying data has been changed via user
        /// interaction.
        /// </summary>
        public event EventHandler DataChanged;
        protected virtual void OnDataChanged(EventArgs e)
        {
            DataChanged?.Invoke( this, e);
        }

        #endregion Custom Events

        #region Misc Properties

        public bool LimitedMode
        {
            get { return _limitedMode; }
            set
            {
                _limitedMode = value;

                // Set control visibility accordingly.
                WpfUtil.SetVisibility(!_limitedMode, bdrNormal,
                    lnkAuto);
                WpfUtil.SetVisibility(_limitedMode, pnlLimited);
            }
        }

        #endregion Misc Properties
    }
}
