/*
 * Lets the user map dataset columns to target column names, in one of two modes. When the dataset
 * is calculated, one row is built per current field, and further rows are added for mappings whose
 * source field is gone; these rows show in the virtualized _lstColumnMapping list. Otherwise every
 * existing mapping is listed in _lstColumns in simple mode. Because row containers are
 * virtualized, the driver, path, dataset, read-only and compact settings are kept in fields. They
 * are pushed to each realized RowEditor both when set and whenever the generator finishes creating
 * containers. Edits flow back into the shared ColumnRow objects, BuildSelectedPairs reads them
 * out, and each user change notifies the handlers registered with AddChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.SharePoint;
namespace App.Dialogs
{
    internal sealed partial class ColumnMappingControl
    {
        private MetaDataset _metaDataset;
        private SharePointListDriver _listDriver;
        private TypifiedText _sharePointDocumentLibraryPath;
        private bool _isReadOnly;
        private bool _isCompact;
        /// <summary>
        /// Rows shared by both lists; only the list for the current mode has it as ItemsSource, and
        /// it stays null until LoadMapping runs.
        /// </summary>
        private ObservableCollection<ColumnRow> _data;
        private bool _isSimpleMode;
        /// <summary>
        /// Handlers registered through AddChanged and raised by OnChanged after each user edit or
        /// deletion.
        /// </summary>
        private EventHandler _getPropertyChanged;

        public ColumnMappingControl()
        {
            this.InitializeComponent();
            // Scrolling realizes and recycles row containers, so each completed generation
            // re-pushes every stored setting to the new RowEditors and then rewrites checkbox and
            // text state from the data.
            _lstColumnMapping
                .ItemContainerGenerator
                .StatusChanged += delegate
                {
                    if (_lstColumnMapping.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        ApplyDriver(_listDriver);

                        ApplyTypifiedText(_sharePointDocumentLibraryPath);

                        ApplyMetaDataset(_metaDataset);
                        
                        ApplyReadOnly(_isReadOnly);

                        ApplyCompact(_isCompact);

                        EnsureColumnsControlsAreCorrectlyBound();
                    }
                };
        }

        /// <summary>
        /// Example for the calculated case: with fields A, B, C and aliasings A-&gt;x, D-&gt;y, the
        /// rows are A-&gt;x selected, then B and C unselected with empty targets, then D-&gt;y
        /// selected and obsolete with original index -1. SingleOrDefault throws if two aliasings
        /// share the same Name1.
        /// </summary>
        public void LoadMapping(NamePairCollection aliasings, MetaDataset metaDataset)
        {
            _metaDataset = metaDataset;
            _data = new ObservableCollection<ColumnRow>();
            if (MetaDataset.IsCalculated(metaDataset))
            {
                var currentColumns = metaDataset.Dataset.FieldNames.ToList();
                for(int i=0;i<=currentColumns.Count-1;i++)
                {
                    var aliasing = aliasings.SingleOrDefault(p => p.Name1 == currentColumns[i]);

                    if (aliasing != null)
                    {
                        // column is still present in the dataset
                        _data.Add(new ColumnRow(aliasing.Name1, aliasing.Name2, isSelected: true,isObsolete:false,originalIndex:i));
                    }
                    else
                    {
                        // new column
                        _data.Add(new ColumnRow(currentColumns[i], string.Empty, isSelected: false, isObsolete:false,originalIndex:i));
                    }
                }

                // Set of current field names, used to find aliasings whose source field no longer
                // exists.
                var hash = new HashSet<string>(currentColumns);

                // mapped columns that are no longer present in the dataset
                foreach (var ns in aliasings)
                {
                    if (!hash.Contains(ns.Name1))
                    {
                        _data.Add(new ColumnRow(ns.Name1, ns.Name2, isSelected:true,isObsolete:true,originalIndex:-1));
                    }
                }
                
                _lstColumnMapping.ItemsSource = _data;

                // Binding runs here for containers that already exist; the StatusChanged handler
                // runs it again once new containers have been generated.
                EnsureColumnsControlsAreCorrectlyBound();

                SetSimpleMode(false);

            }
            else
            {
                // Without a calculated dataset there are no fields to compare against, so every
                // aliasing becomes a selected, non-obsolete row with no original index.
                foreach (var ns in aliasings)
                {
                    _data.Add(new ColumnRow(ns.Name1, ns.Name2, isSelected:true,isObsolete:false,originalIndex:-1));
                }

                _lstColumns.ItemsSource = _data;
                
                SetVisibilityOfColumnsControlsAccordingToActionMode();

                SetSimpleMode(true);
            }

            // The preview panel is visible only in simple mode.
            WpfUtil.SetVisibility(_isSimpleMode, previewPanel);            
        }
        
        /// <summary>
        /// The driver is stored first, so rows realized later receive it from the StatusChanged
        /// handler. Only RowEditors of currently realized containers are updated here, and nothing
        /// is updated if the panel does not exist yet.
        /// </summary>
        public void ApplyDriver(SharePointListDriver listDriver)
        {
            _listDriver = listDriver;

            var stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_lstColumnMapping);

            if (stackPanel != null)
            {
                foreach (var item in stackPanel.Children)
                {
                    var target = WpfUtil.FindFirstVisualChild<RowEditor>((ContentPresenter)item);

                    if (target != null)
                    {
                        target.ExposeSharePointDriver(_listDriver);
                    }
                }
            }
        }

        /// <summary>
        /// Same store-then-push pattern as ApplyDriver, for the document library path.
        /// </summary>
        public void ApplyTypifiedText(TypifiedText sharePointDocumentLibraryPath)
        {
            _sharePointDocumentLibraryPath = sharePointDocumentLibraryPath;

            var stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_lstColumnMapping);

            if (stackPanel != null)
            {
                foreach (var item in stackPanel.Children)
                {
                    var target = WpfUtil.FindFirstVisualChild<RowEditor>((ContentPresenter)item);

                    if (target != null)
                    {
                        target.ExposeUserInput(_sharePointDocumentLibraryPath);
                    }
                }                
            }
        }

        /// <summary>
        /// Same store-then-push pattern, for the dataset; this also overwrites the dataset set by
        /// LoadMapping.
        /// </summary>
        public void ApplyMetaDataset(MetaDataset metaDataset)
        {
            _metaDataset = metaDataset;

            var stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_lstColumnMapping);

            if (stackPanel != null)
            {
                foreach (var item in stackPanel.Children)
                {
                    var target = WpfUtil.FindFirstVisualChild<RowEditor>((ContentPresenter)item);

                    if (target != null)
                    {
                        target.ExposeMetaDataset(_metaDataset);
                    }
                }
            }
        }
        /// <summary>
        /// Same store-then-push pattern, for the compact flag.
        /// </summary>
        public void ApplyCompact(bool isCompact)
        {
            _isCompact = isCompact;

            var stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_lstColumnMapping);

            if (stackPanel != null)
            {
                foreach (var item in stackPanel.Children)
                {
                    var target = WpfUtil.FindFirstVisualChild<RowEditor>((ContentPresenter)item);

                    if (target != null)
                    {
                        target.ExposeCompact(_isCompact);
                    }
                }
            }
        }

        /// <summary>
        /// Same store-then-push pattern, for the read-only flag.
        /// </summary>
        public void ApplyReadOnly(bool isReadOnly)
        {
            _isReadOnly = isReadOnly;

            var stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_lstColumnMapping);

            if (stackPanel != null)
            {
                foreach (var item in stackPanel.Children)
                {
                    var target = WpfUtil.FindFirstVisualChild<RowEditor>((ContentPresenter)item);

                    if (target != null)
                    {
                        target.ExposeReadOnly(_isReadOnly);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes only realized RowEditors; nothing is stored, so containers generated later are
        /// not refreshed by this call.
        /// </summary>
        public void RefreshRows()
        {
            var stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_lstColumnMapping);

            if (stackPanel != null)
            {
                foreach (var item in stackPanel.Children)
                {
                    var target = WpfUtil.FindFirstVisualChild<RowEditor>((ContentPresenter)item);

                    if (target != null)
                    {
                        target.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Copies each realized row's ColumnRow state into its checkbox and RowEditor, since
        /// recycled containers can still show a previous row's values.
        /// </summary>
        private void EnsureColumnsControlsAreCorrectlyBound()
        {
            // Column Mapping Mode
            if (_lstColumnMapping.ItemsSource == null)
                return; // not yet initialized

            if (_isSimpleMode)
                return; // we are in simple mode

            // as the item templates are virtualized the following is required to
            // ensure that all controls effectively unselected will be bound correctly
            // as only the visual children are cycled
            var sp = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_lstColumnMapping);

            if (sp == null)
                return; // not yet initialized

            // Setting IsChecked and Text below fires the state and text change handlers; the flag
            // makes them return early, so no change is reported and nothing is written back.
            _isProgrammaticallyCustomizingControls = true;

            foreach (UIElement item in sp.Children)
            {
                var cb = WpfUtil.FindFirstVisualChild<CheckBox>((ContentPresenter)item);

                if (cb != null)
                {
                    var av = cb.Tag as ColumnRow;

                    if (av != null)
                    {
                        // update controls according to data

                        cb.IsChecked = av.IsSelected;

                        var tb = WpfUtil.FindFirstVisualChild<RowEditor>((ContentPresenter)item);

                        if (tb != null)
                        {
                            tb.Text = av.DbColumnName;
                        }
                    }
                }
            }

            _isProgrammaticallyCustomizingControls = false;
        }
        
        /// <summary>
        /// Finds the row whose target name equals name1; First throws if none matches. This serves
        /// as the lookup callback for DialogHelper in ValidateSelection.
        /// </summary>
        private Control FindTargetControl(string name1)
        {
            // perform search in virtualized environment every time
            var data = _data.First(p => p.DbColumnName == name1);
            var container = WpfUtil.FindItemControl<RowEditor>(_lstColumnMapping, data, StringTable.Get(1113207841), false);
            return container;
        }

        /// <summary>
        /// The checks run in order: no selected pair, then a selected row with a blank target, then
        /// DialogHelper's check over the selected target names. The callback runs before any
        /// warning is shown, and a false return means a warning was displayed.
        /// </summary>
        public bool ValidateSelection(Action beforewarningAction)
        {
            if (CollectionUtil.IsListNullOrEmpty(BuildSelectedPairs()))
            {
                beforewarningAction?.Invoke();  

                Focus();

                MessageBoxService.ShowWarningPopup("No columns selected.", this);
                return false;
            }

            foreach (var item in _data)
            {
                if (item.IsSelected && string.IsNullOrWhiteSpace(item.DbColumnName))
                {
                    // target empty
                    beforewarningAction?.Invoke();
                    // Scrolls the first offending row to the centre so that its container is
                    // realized and visible with the warning.
                    ItemHighlighter.ScrollIntoViewCentered(_lstColumnMapping, item, StringTable.Get(1113207841));
                    MessageBoxService.ShowWarningPopup("Target name is empty.", this);
                    return false;
                }
            }

            if (!DialogHelper.ProcessInSelectedTabUsingFirstControlWithinError(BuildSelectedPairs().Names2, FindTargetControl, "Column name is empty.", "Column Mapping", beforewarningAction))
            {
                return false;
            }
        
            return true;
        }

        private void OnViewChanged(object sender, SelectionChangedEventArgs e)
        {
            SetVisibilityOfColumnsControlsAccordingToActionMode();
        }

        /// <summary>
        /// Removes every selected row from _data, then keeps the selection near its old place.
        /// Example: with five rows and rows 3 and 4 selected, SelectedIndex is 3 and three rows
        /// remain, so the selection moves to index 2. With no rows left it becomes -1.
        /// </summary>
        private void DeleteSelectedColumns(object sender,RoutedEventArgs e)
        {
            if (_data == null)
                return;

            var selectedIndex = _lstColumns.SelectedIndex;

            var obsoleteColumns = _lstColumns.SelectedItems.Cast<ColumnRow>().ToList();

            // remove one by one, they might not be contigous
            for (var i = (obsoleteColumns.Count) - 1; i >= 0; i--)
            {
                _data.Remove(obsoleteColumns[i]);
            }

            _lstColumns.SelectedIndex = (selectedIndex <= _lstColumns.Items.Count - 1) ? selectedIndex : _lstColumns.Items.Count - 1;
                       
            OnChanged(EventArgs.Empty);
        }
       
        private void SetVisibilityOfColumnsControlsAccordingToActionMode()
        {
            // Deleting is possible only while at least one row is selected in _lstColumns.
            DeleteColumnButton.IsEnabled = _lstColumns.SelectedItems.Count > 0;
        }

        private void OnColumnStateChanged(object sender, RoutedEventArgs e)
        {
            if (_isProgrammaticallyCustomizingControls)
                return;

            OnChanged(EventArgs.Empty);
        }

        private bool _isProgrammaticallyCustomizingControls;

        /// <summary>
        /// The sender's Tag must hold the ColumnRow it edits; a null text is stored as an empty
        /// string, so the blank-target check in ValidateSelection still catches it.
        /// </summary>
        private void OnColumnNameChanged(object sender, TextChangedEventArgs e)
        {
            if (_isProgrammaticallyCustomizingControls)
                return;

            var texbox = (RowEditor)sender;
            var data = (ColumnRow)texbox.Tag;
            data.DbColumnName = texbox.Text ?? string.Empty;

            OnChanged(EventArgs.Empty);
        }
       
        public bool IsInSimpleMode()
        {
            return _isSimpleMode;
        }

        /// <summary>
        /// The mapping scroll viewer and the simple-mode panel are always shown in opposite states.
        /// </summary>
        public void SetSimpleMode(bool isSimpleMode)
        {
            _isSimpleMode = isSimpleMode;            

            WpfUtil.SetVisibility(!_isSimpleMode, MapColumnsScrollViewer);

            WpfUtil.SetVisibility(_isSimpleMode, simpleModePanel);
        }

        /// <summary>
        /// Pairs source name to target name for each selected row, including selected obsolete
        /// rows; the result is empty when there is no data.
        /// </summary>
        public NamePairCollection BuildSelectedPairs()
        {
            var toReturn = new NamePairCollection();
            
            if (!CollectionUtil.IsListNullOrEmpty(_data))
            {
                foreach (var data in _data)
                {
                    if (data.IsSelected)
                    {
                        toReturn.Add(new NamePair(data.ColumnName, data.DbColumnName));
                    }
                }
            }

            return toReturn;
        }

        public void AddChanged(EventHandler e)
        {
            _getPropertyChanged += e;
        }

        public void RemoveChanged(EventHandler e)
        {
            _getPropertyChanged -= e;
        }

        protected void OnChanged(EventArgs e)
        {
            _getPropertyChanged?.Invoke(this, e);
        }
    }
}
