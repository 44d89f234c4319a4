/*
 * Shows a SharePoint-to-database column mapping in one of two modes. For a calculated dataset,
 * DatabaseColumnListbox shows one row per dataset field, each with a checkbox and a
 * MappingRowEditor. Otherwise MappingListBox lists the given mappings, and rows there can only be
 * removed. The driver, parser, dataset, read-only and required settings are kept in fields and
 * pushed to each row editor the list has realized; they are pushed again whenever the container
 * generator reports ContainersGenerated. User edits update the MappingRow items and raise the
 * changed event, and BuildMappings collects the selected rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.SharePoint;

namespace Views
{
    internal sealed partial class DbColumnListSelectControlList : UserControl
    {      
        private MetaDataset _metaDataset;
        private SharePointListDriver _driver;
        private TypifiedText _parserObject;
        private bool _isReadOnly = false;
        private bool _isRequired = false;
        private ObservableCollection<MappingRow> _columnListItemCollection;

        //true while the mapped list editor is shown instead of the column list.
        private bool _isEditorVisible = false;

        /// <summary>
        /// Set while ReFocusCloneEnabledCheckboxes writes checkbox and text values; the checkbox
        /// and text handlers return early while it is set, so code-driven updates are not taken as
        /// user edits and raise no change event.
        /// </summary>
        private bool _isInitializing = false;

        /// <summary>
        /// Changed-event handler list, updated atomically by AddChangedHandler and
        /// RemoveChangedHandler.
        /// </summary>
        private EventHandler _columnsChanged;
       
        public DbColumnListSelectControlList()
        {
            // The subscription below lets rows whose containers are generated after a Push call
            // still receive the stored settings.
            InitializeComponent();

            //when the collections are generated
            this.DatabaseColumnListbox.ItemContainerGenerator.StatusChanged += StatusChangedEventHandler;
        }

        /// <summary>
        /// expecting an NamePairList with Name1 = Sharepoint column name, Name2 = database column name
        /// </summary>
        public void LoadMappings(NamePairCollection columns, MetaDataset fTree)
        {
            _metaDataset = fTree;

            // Each call replaces the previous row collection completely.
            _columnListItemCollection = new ObservableCollection<MappingRow>();
        
            if (MetaDataset.IsCalculated(fTree))
            {
                List<string> ftreeFields = fTree.Dataset.FieldNames.ToList();
                
                for (int i = 0; i <= ftreeFields.Count - 1; i++)
                {
                    // SingleOrDefault throws InvalidOperationException if columns holds two
                    // entries with the same Name1. Example: fields [A, B] with mappings [(A, x),
                    // (C, y)] give A selected with x at sort position 0 and B unselected with an
                    // empty name at 1; the loop below then appends C with y at -1.
                    var column = columns.SingleOrDefault(t => t.Name1 == ftreeFields[i]);
                    if(column != null)
                    {
                        _columnListItemCollection.Add(new MappingRow(column.Name1, column.Name2, true, false, i));
                    }
                    else
                    {
                        _columnListItemCollection.Add(new MappingRow(ftreeFields[i], string.Empty, false, false, i));
                    }
                }
                
                // Lets the second loop test membership without scanning the field list for each
                // mapping.
                var fTreeFieldsList = new HashSet<string>(ftreeFields); //also create a hashset holding the same values for performance
                foreach(var nameColumn in columns)
                {
                    if(! fTreeFieldsList.Contains(nameColumn.Name1))
                    {
                        _columnListItemCollection.Add(new MappingRow(nameColumn.Name1, nameColumn.Name2, true, true, -1)); //-1 = unsorted
                    }
                }
                
                DatabaseColumnListbox.ItemsSource = _columnListItemCollection;
                ReFocusCloneEnabledCheckboxes();

                SetEditorVisible(false);
            }
            else
            {
                // Without a calculated dataset, every mapping becomes a selected, unsorted row in
                // MappingListBox.
                foreach (var column in columns)
                {
                    _columnListItemCollection.Add(
                        new MappingRow(column.Name1, column.Name2, true, false, -1)); //-1 = unsorted
                }

                MappingListBox.ItemsSource = _columnListItemCollection;
                // Sets the remove button state from the current selection of the newly bound list.
                RemoveSelectedItemAction();

                SetEditorVisible(true);
            }

            // The header is shown only in mapped list editor mode.
            WpfUtil.SetVisibility(_isEditorVisible, Header);       
        }
        
        /// <summary>
        /// set text parser and parser values.
        /// </summary>
        public void PushText(TypifiedText parser)
        {
            _parserObject = parser;

            //update the value of each control...
            var itemsControl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(DatabaseColumnListbox);
            // The panel is null before the list is laid out; then only the field is stored, and
            // StatusChangedEventHandler applies it once containers are generated. Only children
            // the virtualizing panel has realized are reached here.
            if (itemsControl != null)
            {
                foreach (var hdi in itemsControl.Children)
                {
                    var dbColumnMappedCombobox = WpfUtil.FindFirstVisualChild<MappingRowEditor>(
                        (ContentPresenter) hdi);

                    // Children without a MappingRowEditor are skipped.
                    dbColumnMappedCombobox?.SetParser(_parserObject);
                }
            }
        }

        /// <summary>
        /// set sharepoint driver including views on each comboxbox item.
        /// </summary>
        public void PushListDriver(SharePointListDriver driver)
        {
            _driver = driver;

            //update the value of each control...
            var itemsControl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(DatabaseColumnListbox);
            if (itemsControl != null)
            {
                foreach (var hdi in itemsControl.Children)
                {
                    var dbColumnMappedCombobox = WpfUtil.FindFirstVisualChild<MappingRowEditor>(
                        (ContentPresenter) hdi);

                    dbColumnMappedCombobox?.SetDriver(_driver); 
                }
            }
        }

        /// <summary>
        /// set the dataset on each row editor.
        /// </summary>
        public void PushDataset(MetaDataset tree)
        {
            _metaDataset = tree;

            //update the value of each control...
            var itemsControl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(DatabaseColumnListbox);
            if (itemsControl != null)
            {
                foreach (var hdi in itemsControl.Children)
                {
                    var dbColumnMappedCombobox = WpfUtil.FindFirstVisualChild<MappingRowEditor>(
                        (ContentPresenter)hdi);

                    dbColumnMappedCombobox?.SetDataStructure(_metaDataset);
                }
            }
        }

        /// <summary>
        /// if the row editors are read-only.
        /// </summary>
        public void SetMappingReadOnly(bool isReadOnly)
        {
            _isReadOnly = isReadOnly;

            var itemsControl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(DatabaseColumnListbox);
            if (itemsControl != null)
            {
                foreach (var hdi in itemsControl.Children)
                {
                    var dbColumnMappedCombobox = WpfUtil.FindFirstVisualChild<MappingRowEditor>(
                        (ContentPresenter)hdi);

                    dbColumnMappedCombobox?.SetReadOnly(isReadOnly);
                }
            }
        }

        public void SetMappingRequired(bool isRequired)
        {
            _isRequired  = isRequired;

            var itemsControl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(DatabaseColumnListbox);

            // As in the other Push methods, the stored value alone is kept until containers are
            // generated.
            if (itemsControl == null) return;

            foreach (var hdi in itemsControl.Children)
            {
                var dbColumnMappedCombobox = WpfUtil.FindFirstVisualChild<MappingRowEditor>((ContentPresenter)hdi);
                dbColumnMappedCombobox?.SetRequired(isRequired);
            }
        }


        /// <summary>
        /// refreshes each row editor.
        /// </summary>
        public void RefreshChildren()
        {
            var itemsControl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(DatabaseColumnListbox);
            if (itemsControl != null)
            {
                foreach (var hdi in itemsControl.Children)
                {
                    WpfUtil.FindFirstVisualChild<MappingRowEditor>((ContentPresenter)hdi)?.RefreshEditor();
                }
            }
        }

        /// <summary>
        /// pushes the current settings to the rows once their containers are generated.
        /// </summary>
        private void StatusChangedEventHandler(object sender, EventArgs e)
        {
            // The handler runs on every generator status change but acts only at
            // ContainersGenerated. It re-applies all five stored settings and then syncs
            // checkboxes and column text with their items.
            if (DatabaseColumnListbox.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                PushListDriver(_driver);
                PushText(_parserObject);
                PushDataset(_metaDataset);
                SetMappingReadOnly(_isReadOnly);
                SetMappingRequired(_isRequired);
                ReFocusCloneEnabledCheckboxes();
            }
        }

        //syncs each row's checkbox and column editor with its item.
        private void ReFocusCloneEnabledCheckboxes()
        {
            // There is nothing to sync before items are bound, and in editor mode the rows live in
            // MappingListBox instead.
            if (DatabaseColumnListbox.ItemsSource == null) return;
            if (_isEditorVisible) return; 

            var itemsControl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(DatabaseColumnListbox);
            if (itemsControl == null) return;

            // Setting IsChecked and Text below raises the checkbox and text handlers; this flag
            // stops them from writing back to the items or raising OnChanged.
            _isInitializing = true;

            foreach (var hdi in itemsControl.Children)
            {
                var checkbox = WpfUtil.FindFirstVisualChild<CheckBox>((ContentPresenter) hdi);

                // The pattern match checks and casts in one step; rows whose checkbox Tag is not a
                // MappingRow are skipped.
                if (checkbox == null || !(checkbox.Tag is MappingRow tagItem)) continue;
                checkbox.IsChecked = tagItem.IsSelected;

                var dbColumnMappedCombobox = WpfUtil.FindFirstVisualChild<MappingRowEditor>((ContentPresenter)hdi);
                if (dbColumnMappedCombobox != null)
                {
                    dbColumnMappedCombobox.Text = tagItem.DbColumnName;
                }
            }
        
            _isInitializing = false;
        }

        /// <summary>
        /// listbox selection changed in the right-side listbox (that holds the mapping)
        /// </summary>
        private void DbColumnMappedListbox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            RemoveSelectedItemAction();
        }

        /// <summary>
        /// removes the selected mappings from the right-side listbox and keeps a nearby item selected.
        /// </summary>
        private void RemoveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_columnListItemCollection == null) return;

            var selectedIndex = MappingListBox.SelectedIndex;
            // The selection is copied with ToList because removing items from the bound collection
            // changes SelectedItems.
            var selectedItems = MappingListBox.SelectedItems.Cast<MappingRow>().ToList();

            for (int i = selectedItems.Count - 1; i >= 0; i--)
            {
                _columnListItemCollection.Remove(selectedItems[i]);
            }

            // The old index is kept when it is still in range, otherwise the last item is
            // selected. Example: with 5 items, index 4 selected and 2 rows removed, lastIndex is
            // 2, so index 2 is selected. If every row is removed, lastIndex is -1 and the
            // selection is cleared.
            var lastIndex = MappingListBox.Items.Count - 1;
            MappingListBox.SelectedIndex = selectedIndex <= lastIndex ? selectedIndex : lastIndex;
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// if any items are selected in right-side listbox (that holds the mapping). The action button is enabled.
        /// </summary>
        private void RemoveSelectedItemAction()
        {
            RemoveButton.IsEnabled = MappingListBox.SelectedItems.Count > 0;
        }

        /// <summary>
        /// column checkbox (left-side) was flipped, information must be updated + event raised.
        /// </summary>
        private void ColumnCheckbox_CheckedOrUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Ignores changes made by ReFocusCloneEnabledCheckboxes.
            if (_isInitializing) return;

            var checkbox = (CheckBox)sender;
            ((MappingRow)checkbox.Tag).IsSelected = checkbox.IsChecked == true;
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Database textbox text changed on the left side. Information is updated and column changed event is fired.
        /// </summary>
        private void DbColumn_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (_isInitializing) return;

            // The cast throws if sender is not a MappingRowEditor; a null Text is stored as an
            // empty string.
            var txtbox = (MappingRowEditor)sender;
            ((MappingRow)txtbox.Tag).DbColumnName = txtbox.Text ?? string.Empty;
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// if the mapped list editor is shown.
        /// </summary>
        public bool IsEditorVisible()
        {
            return _isEditorVisible;
        }

        /// <summary>
        /// shows the mapped list editor, or the column list when hidden.
        /// </summary>
        public void SetEditorVisible(bool visible)
        {
            // PlaceholderBorder and EditorPanel are always set to opposite visibility.
            _isEditorVisible = visible;
            WpfUtil.SetVisibility(!_isEditorVisible, PlaceholderBorder);
            WpfUtil.SetVisibility(_isEditorVisible, EditorPanel);
        }

        /// <summary>
        /// returns a collection of selected values from the SharePointColumnMapping (Name1 = SharePoint Column name, Name2 = db column name)
        /// </summary>
        public SharePointColumnMappingCollection BuildMappings()
        {
            var selectedCollection = new SharePointColumnMappingCollection();

            // An empty or missing row list yields an empty collection, never null.
            if (CollectionUtil.IsListNullOrEmpty(_columnListItemCollection)) 
                return selectedCollection;

            foreach (var selectedItem in _columnListItemCollection)
            {
                // Only checked rows are returned, in collection order. In editor mode every loaded
                // row starts selected, so all rows that were not removed are returned.
                if (selectedItem.IsSelected)
                {
                    selectedCollection.Add(new NamePair(selectedItem.ColumnName, selectedItem.DbColumnName));
                }
            }

            return selectedCollection;
        }

        public void AddChangedHandler(EventHandler handler)
        {
            EventHandler current;
            EventHandler updated;
            // Lock-free update: Delegate.Combine builds a new delegate from a snapshot, and
            // CompareExchange stores it only if the field still holds that snapshot; otherwise
            // another thread changed it and the loop retries.
            do
            {
                current = _columnsChanged;
                updated = (EventHandler)Delegate.Combine(current, handler);
            }
            while (Interlocked.CompareExchange(ref _columnsChanged, updated, current) != current);
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            EventHandler current;
            EventHandler updated;
            // Same retry loop as AddChangedHandler; removing a handler that is not in the list
            // leaves it unchanged.
            do
            {
                current = _columnsChanged;
                updated = (EventHandler)Delegate.Remove(current, handler);
            }
            while (Interlocked.CompareExchange(ref _columnsChanged, updated, current) != current);
        }

        protected void OnChanged(EventArgs e)
        {
            // With no handlers registered, the null-conditional call does nothing.
            _columnsChanged?.Invoke(this, e);
        }
    }
}
