using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.DataDrivers.Salesforce;

namespace Views;

/// <summary>
/// A data grid that maps columns in source data to columns in SalesforceObject
/// </summary>

internal sealed partial class ColumnMappingView : UserControl
{
    /// <summary>
    /// Set through SetDataset or ApplyDataset; Load replaces it before building rows, so rows
    /// always come from the dataset passed to Load.
    /// </summary>
    MetaDataset _metaDataset;
    TypifiedText objectName;

    SalesforceObjectExplorer _salesforceObjectExplorer;


    /// <summary>
    /// The source data rows, with their salesforce field mappings
    /// </summary>
    ObservableCollection<ColumnMappingItem> _rows;

    /// <summary>
    /// whether the mapped columns list is shown instead of the source columns
    /// </summary>
    bool _isSalesforceDestinationSelected;

    /// <summary>
    /// whether to ignore updating when text box edits etc so we can programatically reorganise / rename
    /// </summary>
    bool _ignoreTextChanges;

    /// <summary>
    /// Backing delegate for AddMappingChanged and RemoveMappingChanged; raised by OnMappingChanged
    /// after user edits, never while _ignoreTextChanges is set.
    /// </summary>
    EventHandler _Changed;

    public ColumnMappingView()
    {
        InitializeComponent();
        // Rows are virtualised, so text boxes and check boxes only exist once containers are
        // generated; this hook pushes state into them at that point.
        _columnsLists.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorOnStatusChanged;
    }


    public MetaDataset GetDataset()
    {
        return _metaDataset;
    }

    public void SetDataset(MetaDataset d)
    {
        _metaDataset = d;
    }

    public TypifiedText ObjectName
    {
        get { return objectName; }
        set { objectName = value; }
    }

    public SalesforceObjectExplorer GetObjectExplorer()
    {
        return _salesforceObjectExplorer;
    }

    public void SetObjectExplorer(SalesforceObjectExplorer s)
    {
        _salesforceObjectExplorer = s;
    }

    /// <summary>
    /// Populate the grid with the given data
    /// </summary>
    /// <param name="columnMap"></param>
    /// <param name="dataset"></param>
    public void Load(NamePairCollection columnMap, MetaDataset dataset)
    {
        SetDataset(dataset); // setup the local record of it

        // create new rows based on this incoming data?
        _rows = new ObservableCollection<ColumnMappingItem>();

        // when this view actually is  a dataset
        if (MetaDataset.IsCalculated(GetDataset()))
        {
            // Index i becomes the row ordinal, so visible rows keep the source field order.
            List<string> sourceFieldNames = GetDataset().Dataset.FieldNames.ToList();

            // create a row for each field, map any that we can from mapping list
            for (int i = 0; i <= sourceFieldNames.Count - 1; i++)
            {
                // SingleOrDefault throws if columnMap holds two pairs with the same Name1, so
                // source names must be unique in the map.
                NamePair np = columnMap.SingleOrDefault(by => by.Name1 == sourceFieldNames[i]);
                if (np != null)
                    _rows.Add(new ColumnMappingItem(np.Name1,np.Name2, true, false, i));
                else
                    _rows.Add(new ColumnMappingItem(sourceFieldNames[i],string.Empty,false, false, i));
            }

            // search for things that are mapped but hidden e.g. a UK Post Code could map to the same Sf
            // Billing Post code as the UK state. The US user won't see the UK state or its mapping but Morph
            // will retain it when the data is mapped back to the Salesforce object.

            var ordinalLookup = new HashSet<string>(sourceFieldNames); // removed LINQ Contains for efficiency
            // Pairs whose source field is absent from this dataset are kept as hidden rows with
            // ordinal -1, so BuildColumnMappings still writes them back.
            foreach (var theNamePair in columnMap)
            {
                if (!ordinalLookup.Contains(theNamePair.Name1)) // we can just ignore fields that didn't come from source data
                {
                    _rows.Add(new ColumnMappingItem(theNamePair.Name1, theNamePair.Name2, true, true, -1));
                }
            }

            // Calculated datasets use the checkbox list; the else branch uses the destination grid
            // instead, and SetPanelMode shows only the matching one.
            _columnsLists.ItemsSource = _rows;
            // Runs before SetPanelMode(false), so if the panel flag is still true from an earlier
            // load this returns early; the generator hook covers it later.
            UpdateSelectedCheckboxContentsFromRows();
            SetPanelMode(false);
        }
        else
        {
            // map the whole set we got
            foreach (var theNamePair in columnMap)
            {
                // Every pair is marked selected, so BuildColumnMappings returns the whole incoming
                // map unless rows are removed.
                _rows.Add(new ColumnMappingItem(theNamePair.Name1, theNamePair.Name2, true, false, -1));
            }
            _salesforceColumnDataGrid.ItemsSource = _rows;
            UpdateRemoveButtonState();
            SetPanelMode(true);
        }

        // The prevalidation label is shown only in destination mode.
        WpfUtil.SetVisibility(_isSalesforceDestinationSelected, _prevalidationLabel);
    }


    public void SetObjectName(TypifiedText t)
    {
        ObjectName = t;
        UpdateSelectedObjectText();
    }


    /// <summary>
    /// make the selected text boxes reflect the current selected object name
    /// </summary>
    void UpdateSelectedObjectText()
    {
        // Only realised containers are walked; rows scrolled out of view pick up the object name
        // when the generator fires again.
        var visualChild = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_columnsLists);

        if (visualChild != null)
        {
            foreach (var visual in visualChild.Children)
            {
                // The cast assumes every panel child is a ContentPresenter from the item template;
                // anything else throws.
                var textBox = WpfUtil.FindFirstVisualChild<SalesforceColumnSelectionTextBox>((ContentPresenter) visual);
                if (textBox != null)
                    textBox.ObjectName = ObjectName;
                    
            }
        }
    }

    /// <summary>
    /// Set the data explore to use for fields columns
    /// </summary>
    /// <param name="b"></param>
    public void ApplyObjectExplorer(SalesforceObjectExplorer b)
    {
        SetObjectExplorer(b);
        UpdateSelectedSalesforceObjectExplorers();
    }

    /// <summary>
    /// make the selected text boxes reflect the current object explorer
    /// </summary>
    void UpdateSelectedSalesforceObjectExplorers()
    {
        var visualChild = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_columnsLists);

        if (visualChild != null)
        {
            foreach (var visual in visualChild.Children)
            {
                var textBox = WpfUtil.FindFirstVisualChild<SalesforceColumnSelectionTextBox>((ContentPresenter)visual);
                if (textBox != null)
                    textBox.SetObjectExplorer(GetObjectExplorer());
            }
        }
    }

    public void ApplyDataset(MetaDataset dataset)
    {
        SetDataset(dataset);
        UpdateSelectedMetaDatasets();
    }

    /// <summary>
    /// make the selected text boxes reflect the current dataset
    /// </summary>
    void UpdateSelectedMetaDatasets()
    {
        var visualChild = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_columnsLists);

        if (visualChild != null)
        {
            foreach (var visual in visualChild.Children)
            {
                var textBox = WpfUtil.FindFirstVisualChild<SalesforceColumnSelectionTextBox>((ContentPresenter)visual);
                if (textBox != null)
                    textBox.SetMetaDataset(GetDataset());
            }
        }
    }

    /// <summary>
    /// Cancels pending describe calls only on text boxes that are currently realised.
    /// </summary>
    public void ResetRows()
    {
        var visualChild = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_columnsLists);

        if (visualChild != null)
        {
            foreach (var visual in visualChild.Children)
            {
                WpfUtil.FindFirstVisualChild<SalesforceColumnSelectionTextBox>((ContentPresenter)visual)?.CancelDescribe();
            }
        }
    }

    /// <summary>
    /// make the check boxes and text boxes reflect the current rows
    /// </summary>
    void UpdateSelectedCheckboxContentsFromRows()
    {
        // Also returns in destination mode, where the checkbox list is hidden and the grid holds
        // the rows.
        if (_columnsLists.ItemsSource == null)
            return;

        if (_isSalesforceDestinationSelected)
            return;

        var visualChild = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_columnsLists);
        if (visualChild == null)
            return;

        // Suppresses TextBoxChanged and _includeColumns_Checked while values are copied in, so
        // reloading does not raise MappingChanged or overwrite rows.
        _ignoreTextChanges = true;
        foreach (UIElement visual in visualChild.Children)
        {
            var checkBox = WpfUtil.FindFirstVisualChild<CheckBox>((ContentPresenter)visual);
            if (checkBox != null)
            {
                if (checkBox.Tag is ColumnMappingItem row)
                {
                    checkBox.IsChecked = row.IsSelected;
                    var textBox = WpfUtil.FindFirstVisualChild<SalesforceColumnSelectionTextBox>((ContentPresenter)visual);
                    if (textBox != null)
                        textBox.Text = row.DbColumnName;
                }
            }
        }
        _ignoreTextChanges = false;
    }

    private void _salesforceColumnDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateRemoveButtonState();
    }

    void _removeColumns_Click(object sender, RoutedEventArgs e)
    {
        if (_rows == null)
            return;

        // need to keep the index we're on
        int prevSelIdx = _salesforceColumnDataGrid.SelectedIndex;

        List<ColumnMappingItem> selectedCols = _salesforceColumnDataGrid.SelectedItems.Cast<ColumnMappingItem>().ToList();
        // Removes from a copied list, so changing _rows does not disturb the grid's live
        // SelectedItems.
        for (int i = selectedCols.Count - 1; i >= 0; i--)
        {
            _rows.Remove(selectedCols[i]);
        }

        // try to keep selection the same
        _salesforceColumnDataGrid.SelectedIndex = prevSelIdx <= _salesforceColumnDataGrid.Items.Count - 1 ? prevSelIdx : _salesforceColumnDataGrid.Items.Count - 1;
        OnMappingChanged(EventArgs.Empty);
    }

    void UpdateRemoveButtonState()
    {
        _removeColumns.IsEnabled = _salesforceColumnDataGrid.SelectedItems.Count > 0;
    }

    private void _includeColumns_Checked(object sender, RoutedEventArgs e)
    {
        if (!_ignoreTextChanges)
        {
            OnMappingChanged(EventArgs.Empty);
        }
    }

    private void TextBoxChanged(object sender, TextChangedEventArgs e)
    {
        if (_ignoreTextChanges)
            return;

        var tb = (SalesforceColumnSelectionTextBox)sender;
        ((ColumnMappingItem)tb.Tag).DbColumnName = tb.Text??string.Empty;
        OnMappingChanged(EventArgs.Empty);
    }

    public bool IsPanelShown()
    {
        return  _isSalesforceDestinationSelected;
    }

    public void SetPanelMode(bool value)
    {
        _isSalesforceDestinationSelected =  value;
        // The checkbox border and destination panel are shown exclusively of each other.
        WpfUtil.SetVisibility(!_isSalesforceDestinationSelected, _bgBorder);
        WpfUtil.SetVisibility(_isSalesforceDestinationSelected, _destinationPanel);
    }

    public SalesforceColumnMappingCollection BuildColumnMappings()
    {
        var outvar = new SalesforceColumnMappingCollection();

        // Returns an empty collection when no rows are loaded; unchecked rows are left out, but
        // hidden mapped rows are selected and included.
        if (!CollectionUtil.IsListNullOrEmpty(_rows))
        {
            foreach (var col in _rows)
            {
                if (col.IsSelected)
                {
                    outvar.Add(new NamePair(col.ColumnName, col.DbColumnName));
                }
            }
        }
        
        return outvar;
    }

    public Thickness UnmappedBorderThickness
    {
        get { return _bgBorder.BorderThickness; }
        set { _bgBorder.BorderThickness = value; }
    }

    public void AddMappingChanged(EventHandler h)
    {
        _Changed += h;
    }

    public void RemoveMappingChanged(EventHandler h)
    {
        _Changed -= h;
    }

    void OnMappingChanged(EventArgs e)
    {
        if (_Changed != null)
            _Changed(this, e);
    }

    void ItemContainerGeneratorOnStatusChanged(object? sender, EventArgs eventArgs)
    {
        // Fires on every regeneration, such as scrolling, so all four updates must be safe to
        // repeat.
        if (_columnsLists.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
        {
            // this is how we get stuff loaded regardless of when the grid has finished showing
            UpdateSelectedMetaDatasets();
            UpdateSelectedSalesforceObjectExplorers();
            UpdateSelectedObjectText();
            // Runs last so the text boxes are filled after they have their dataset, explorer and
            // object name.
            UpdateSelectedCheckboxContentsFromRows();
        }
    }
}
