/*
 * Edits a list of source-to-destination column pairs in one of two modes. When the dataset is
 * calculated, each upstream field becomes a grid row with a checkbox and a SalesforceFieldControl.
 * Otherwise the stored pairs fill a manual list whose selected items can be removed. Both modes
 * share the rows in _values, and GetSelectedMappings reads back the selected ones as NamePairs.
 * Grid rows are virtualized, so the dataset, explorer, object name and checkbox state are pushed
 * into realized row controls whenever containers are generated, while _preventNotify keeps those
 * writes from raising ConfigurationChanged.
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
using Morph.DataDrivers;
using Morph.DataDrivers.Salesforce;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Interaction logic for ColumnMappingPanel.xaml
/// </summary>
internal sealed partial class ColumnMappingPanel : UserControl
{
    #region Fields
    private MetaDataset? dataset;
    private TypifiedText _objectName;
    private SalesforceObjectExplorer? _objectExplorer;
    /// <summary>
    /// Rows shown by whichever list is active. It is null until LoadMappings runs, and
    /// RemoveSelection returns early while it is null.
    /// </summary>
    private ObservableCollection<MappingRow>? _values;
    /// <summary>
    /// Doubles as the manual-mode flag: true shows manualPanel and hides the grid border.
    /// </summary>
    private bool _changeDestination;
    /// <summary>
    /// Set while UpdateSelections writes into row controls, so that the checkbox and text handlers
    /// do not treat those programmatic writes as user edits.
    /// </summary>
    private bool _preventNotify;
    private EventHandler? ConfigurationChanged;
    #endregion

    public ColumnMappingPanel()
    {
        InitializeComponent();
        // Newly realized row controls start without the dataset, explorer, object name or checked
        // state. Each time container generation completes, all four are pushed into the rows now
        // realized.
        datagrid.ItemContainerGenerator.StatusChanged += (sender, args) =>
        {
            if (datagrid.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                UpdateDataset();
                UpdateObjectExplorer();
                UpdateObjectName();
                UpdateSelections();
            }
        };
    }

    public MetaDataset? GetMetaDataset()
    {
        return dataset;
    }

    public void SetMetaDataset(MetaDataset? value)
    {
        dataset = value;
    }

    public TypifiedText ObjectName
    {
        get => _objectName;
        set => _objectName = value;
    }

    public SalesforceObjectExplorer? GetObjectExplorer()
    {
        return _objectExplorer;
    }

    public void SetObjectExplorer(SalesforceObjectExplorer? value)
    {
        _objectExplorer = value;
    }

    /// <summary>Display the specified existing object mapping details.</summary>
    /// <param name="mappings">The mappings.</param>
    public void LoadMappings(NamePairCollection mappings, MetaDataset? metaDataset)
    {
        SetMetaDataset(metaDataset);
        _values = new ObservableCollection<MappingRow>();
        if (MetaDataset.IsCalculated(GetMetaDataset()))
        {
            // Each upstream field becomes one grid row, in field order, and its position j is
            // stored in the row.
            var upstreamColumnNames = GetMetaDataset()!.Dataset.FieldNames.ToList();
            for (var j = 0; j <= upstreamColumnNames.Count - 1; j++)
            {
                // If two mappings share the same Name1, SingleOrDefault throws.
                var sfMapping = mappings.SingleOrDefault(pair => pair.Name1 == upstreamColumnNames[j]);
                if (sfMapping != null)
                {
                    // Example: fields [Id, Name] and mappings {Name→Title, Old→X} give Id
                    // unselected and blank at 0, then Name→Title selected at 1. Old→X is appended
                    // by the next loop as selected, with its fourth argument true and index -1.
                    _values.Add(new MappingRow(sfMapping.Name1, sfMapping.Name2, true, false, j));
                }
                else
                {
                    _values.Add(new MappingRow(upstreamColumnNames[j], String.Empty, false, false, j));
                }
            }
            // Mappings whose source is not an upstream field are kept, appended after the upstream
            // rows and marked selected, so GetSelectedMappings still returns them.
            var upstreamColumns = new HashSet<string>(upstreamColumnNames);
            foreach (var mapping in mappings)
            {
                if (!upstreamColumns.Contains(mapping.Name1))
                {
                    _values.Add(new MappingRow(mapping.Name1, mapping.Name2, true, true, -1));
                }
            }
            datagrid.ItemsSource = _values;
            // This may return early if the grid has not realized its rows yet. The StatusChanged
            // handler repeats it once containers exist.
            UpdateSelections();
            SetManualMode(false);
        }
        else
        {
            // Manual mode shows every stored pair, in order, as a selected row.
            foreach (var ci in mappings)
            {
                _values.Add(new MappingRow(ci.Name1, ci.Name2, true, false, -1));
            }
            manualList.ItemsSource = _values;
            UpdateCheckBoxes();
            SetManualMode(true);
        }
        // The banner shows only in manual mode, because SetManualMode has just set
        // _changeDestination.
        WpfUtil.SetVisibility(_changeDestination, new UIElement[1] {
            noticeBanner
        });
    }

    public void SetObjectName(TypifiedText objectName)
    {
        ObjectName = objectName;
        UpdateObjectName();
    }

    private void UpdateObjectName()
    {
        // Only rows realized in the VirtualizingStackPanel are reached. Rows realized later
        // receive the name through the StatusChanged handler.
        if (WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(datagrid) != null)
        {
            foreach (object child in WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(datagrid).Children)
            {
                SalesforceFieldControl? sfFieldCtrl = WpfUtil.FindFirstVisualChild<SalesforceFieldControl>((ContentPresenter)child);
                if (sfFieldCtrl != null)
                {
                    sfFieldCtrl.ObjectName = ObjectName;
                }
            }
        }
    }

    public void UpdateExplorer(SalesforceObjectExplorer? value)
    {
        SetObjectExplorer(value);
        UpdateObjectExplorer();
    }

    /// <summary>
    /// Same walk over realized rows as UpdateObjectName, passing the current explorer to each field
    /// control.
    /// </summary>
    private void UpdateObjectExplorer()
    {
        if (WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(datagrid) != null)
        {
            foreach (object child in WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(datagrid).Children)
            {
                SalesforceFieldControl? sfFieldCtrl = WpfUtil.FindFirstVisualChild<SalesforceFieldControl>((ContentPresenter)child);
                if (sfFieldCtrl != null)
                {
                    sfFieldCtrl.SetData(GetObjectExplorer());
                }
            }
        }
    }

    public void UpdateDataset(MetaDataset? metaDataset)
    {
        SetMetaDataset(metaDataset);
        UpdateDataset();
    }

    /// <summary>
    /// Same walk over realized rows, passing the current dataset to each field control.
    /// </summary>
    private void UpdateDataset()
    {
        if (WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(datagrid) != null)
        {
            foreach (object child in WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(datagrid).Children)
            {
                SalesforceFieldControl? sfFieldCtrl = WpfUtil.FindFirstVisualChild<SalesforceFieldControl>((ContentPresenter)child);
                if (sfFieldCtrl != null)
                {
                    sfFieldCtrl.SetDataset(GetMetaDataset());
                }
            }
        }
    }

    /// <summary>
    /// Asks each realized row's field control to update its values. Rows without a field control
    /// are skipped via the null-conditional call.
    /// </summary>
    public void ResetRows()
    {
        if (WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(datagrid) != null)
        {
            foreach (object child in WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(datagrid).Children)
            {
                SalesforceFieldControl? sfFieldCtrl = WpfUtil.FindFirstVisualChild<SalesforceFieldControl>((ContentPresenter)child);
                sfFieldCtrl?.UpdateValues();
            }
        }
    }

    private void UpdateSelections()
    {
        // In manual mode, or before the grid has items, there are no grid rows to sync.
        if (datagrid.ItemsSource == null || IsManual())
        {
            return;
        }
        // Update checked
        VirtualizingStackPanel? stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(datagrid);
        if (stackPanel == null)
        {
            return;
        }
        // Must be cleared again at the end, or later user edits would stop raising
        // ConfigurationChanged.
        _preventNotify = true;
        foreach (UIElement child in stackPanel.Children)
        {
            CheckBox checkBox = WpfUtil.FindFirstVisualChild<CheckBox>((ContentPresenter)child);
            if (checkBox != null)
            {
                MappingRow? value = checkBox.Tag as MappingRow;
                if (value != null)
                {
                    checkBox.IsChecked = value.IsSelected;
                    // Despite its name this is the row's SalesforceFieldControl. Setting Text
                    // fires TextChanged, which the _preventNotify guard ignores.
                    SalesforceFieldControl? destinationCheckBox = WpfUtil.FindFirstVisualChild<SalesforceFieldControl>((ContentPresenter)child);
                    if (destinationCheckBox != null)
                    {
                        destinationCheckBox.Text = value.DbColumnName;
                    }
                }
            }
        }
        _preventNotify = false;
    }

    private void UpdateDestinationCheckbox(object sender, SelectionChangedEventArgs e)
    {
        UpdateCheckBoxes();
    }

    /// <summary>Removes the changed selection.</summary>
    private void RemoveSelection(object sender, RoutedEventArgs e)
    {
        if (_values == null)
        {
            return;
        }
        // Captured before removal so the selection can stay at the same position afterwards.
        var selectedIndex = this.manualList.SelectedIndex;
        // SelectedItems is copied first, because removing from _values changes the live selection
        // while it is being iterated.
        var selectedItems = this.manualList.SelectedItems.Cast<MappingRow>().ToList();
        for (var i = selectedItems.Count - 1; i >= 0; i--)
        {
            _values.Remove(selectedItems[i]);
        }
        // Example: with 5 items and index 4 selected, removing it leaves 4 items, so 4 is clamped
        // to 3. If the list becomes empty, Count-1 gives -1, which clears the selection.
        this.manualList.SelectedIndex = selectedIndex <= this.manualList.Items.Count - 1
            ? selectedIndex
            : this.manualList.Items.Count - 1;
        RaiseChanged(EventArgs.Empty);
    }

    private void UpdateCheckBoxes()
    {
        // Remove is enabled only while at least one item is selected.
        removeButton.IsEnabled = manualList.SelectedItems.Count > 0;
    }

    private void CheckBox_Changed(object sender, RoutedEventArgs e)
    {
        // Only user toggles notify listeners. Writes made by UpdateSelections are suppressed.
        if (!_preventNotify) RaiseChanged(EventArgs.Empty);
    }

    private void dataDestinationTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_preventNotify)
        {
            return;
        }
        // The control's Tag holds its MappingRow. The typed text is written back to that row, with
        // null stored as an empty string.
        SalesforceFieldControl datasetCell = (SalesforceFieldControl)sender;
        ((MappingRow)datasetCell.Tag).DbColumnName = datasetCell.Text ?? String.Empty;
        RaiseChanged(EventArgs.Empty);
    }

    public bool IsManual()
    {
        return _changeDestination;
    }

    /// <summary>
    /// Only switches which panel is visible. The ItemsSource of either list is left as it is.
    /// </summary>
    public void SetManualMode(bool stateValue)
    {
        _changeDestination = stateValue;
        WpfUtil.SetVisibility(!_changeDestination, new UIElement[1] {
            dataDestinationListBorder
        });
        WpfUtil.SetVisibility(_changeDestination, new UIElement[1] {
            manualPanel
        });
    }

    /// <summary>
    /// Reads _values in either mode and skips unselected rows. Rows loaded in manual mode are all
    /// selected, so every remaining manual row is returned.
    /// </summary>
    public SalesforceColumnMappingCollection GetSelectedMappings()
    {
        SalesforceColumnMappingCollection result = new SalesforceColumnMappingCollection();
        if (!CollectionUtil.IsListNullOrEmpty(_values))
        {
            foreach (MappingRow column in _values!)
            {
                if (column.IsSelected)
                {
                    result.Add(new NamePair(column.ColumnName, column.DbColumnName));
                }
            }
        }
        return result;
    }

    public Thickness PanelBorderThickness
    {
        get => dataDestinationListBorder.BorderThickness;
        set => dataDestinationListBorder.BorderThickness = value;
    }

    public void AddChangedHandler(EventHandler handler)
    {
        // Handlers are combined into one multicast delegate. Delegate.Remove leaves the delegate
        // unchanged if the handler was never added.
        ConfigurationChanged = (EventHandler?)Delegate.Combine(ConfigurationChanged, handler);
    }

    public void RemoveChangedHandler(EventHandler handler)
    {
        ConfigurationChanged = (EventHandler?)Delegate.Remove(ConfigurationChanged, handler);
    }

    protected void RaiseChanged(EventArgs e)
    {
        // Does nothing when no handler is registered.
        ConfigurationChanged?.Invoke(this, e);
    }
}
