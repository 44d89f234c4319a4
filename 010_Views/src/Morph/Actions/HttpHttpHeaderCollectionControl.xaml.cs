/*
 * Code-behind for a WPF list that edits a collection of HTTP headers shown as rows in ctlItems.
 * Assigning Items or ColumnNames rebinds the list, and once the rows' containers are generated
 * each row's value editor is set up again, either to load columns from the action's first input or
 * to offer the ColumnNames list, depending on AllowColumns. Adding, removing, editing (through
 * HttpHeaderDialog), reordering and typing in a row all raise PropertyChanged. The reorder button
 * is kept enabled only while there are at least two rows.
 */
using Morph.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.WebRequests;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Views;

namespace Morph.Actions;
/// <summary>
/// Interaction logic for HttpHeaderCollectionControl.xaml
/// </summary>
partial class HttpHeaderCollectionControl
{
    /// <summary>
    /// Backing field for ColumnNames; it is assigned only through that setter, which also rebinds
    /// the rows so their editors receive the new list.
    /// </summary>
    private IEnumerable<string> _columnNames;

    public FrequentHeader[] FrequentHeaders { get; set; } = WebRequestFrequentValues.GetFequentRequestHeaders();
    public HttpHeaderCollectionControl()
    {
        InitializeComponent();
        ctlItems.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
        ((System.Collections.Specialized.INotifyCollectionChanged)ctlItems.Items).CollectionChanged += ctlItems_CollectionChanged;
    }
    public ActionContainer? Container { get; set; }
    public bool AllowColumns { get; set; }
    /// <summary>
    /// Rebinding ItemsSource regenerates the row containers, so this handler runs again and
    /// reconfigures every row's editor with the current AllowColumns, ColumnNames and project file
    /// path.
    /// </summary>
    private void ctlItems_ItemContainerGenerator_StatusChanged(object? sender, EventArgs e)
    {
        if (ctlItems.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
        {
            foreach (HttpHeader item in ctlItems.Items)
            {
                // The final argument and the resource-resolved element name locate the
                // ParameterEditor2 inside this item's row; the result is dereferenced with the
                // null-forgiving operator, so the row template must contain it.
                var itemCtl = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlItems, item, ResourceStrings.ResolveString(548616783), true);
                itemCtl!.SetFilePath(Container?.GetProjectFilePath());
                if (!AllowColumns)
                {
                    itemCtl.HideListOption();
                    itemCtl.LoadColumnNames(Container?.Action?.FirstInput);
                }
                else
                {
                    itemCtl.HideFilterOption();
                    itemCtl.ListOptionText = Localizer.Localize("Bind to a specific column or, if no columns are selected, the entire smart connector text.");
                    itemCtl.SetListValues(ColumnNames);
                }
            }
        }
    }
    private void ctlItems_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Only Add and Remove are handled here; the Items setter calls SetAvailabilityOfControls
        // itself after rebinding.
        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
            e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
        {
            SetAvailabilityOfControls();
        }
    }

    private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Items must already be assigned before this button is used; Resize lets the container
        // adjust to the new row count.
        Items!.Add(new HttpHeader());
        Container?.Resize();
        OnPropertyChanged(EventArgs.Empty);
    }

    private void btnEdit_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var button = (ImageButton)sender;
        // Each row's buttons carry that row's HttpHeader in Tag.
        var item = (HttpHeader)button.Tag;
        if (HttpHeaderDialog.ShowDialog(item, AllowColumns, ColumnNames, Container?.Action?.FirstInput, FrequentHeaders, System.Windows.Window.GetWindow(this)))
        {
            // The dialog edits the item in place, so the row's header text box and value editor
            // are refreshed from it here; nothing changes and no event is raised when the dialog
            // is cancelled.
            WpfUtil.FindItemControl<ActionTextBox>(ctlItems, item, ResourceStrings.ResolveString(548627161), true)!.Text = item.Header;
            WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlItems, item, ResourceStrings.ResolveString(548616783), true)!.ReloadValue();
            OnPropertyChanged(EventArgs.Empty);
        }
    }

    private void btnRemove_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var button = (ImageButton)sender;
        Items!.Remove((HttpHeader)button.Tag);
        Container?.Resize();
        OnPropertyChanged(EventArgs.Empty);
    }

    private void btnReorder_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // PropertyChanged is raised only when the reorder dialog is confirmed.
        if (ListReorderDialog<HttpHeader>.ShowDialog(Items, "", null, Localizer.Localize("Drag the header fields into the preferred order:"), null, null, System.Windows.Window.GetWindow(this)))
            OnPropertyChanged(EventArgs.Empty);
    }

    private void ctlValue_TypeOrValueChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(EventArgs.Empty);
    }
    private void txtHeader_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        OnPropertyChanged(EventArgs.Empty);
    }
    private void SetAvailabilityOfControls()
    {
        // Reordering needs at least two rows: with one header the button is disabled, with two it
        // is enabled.
        btnReorder.IsEnabled = ctlItems.Items.Count > 1;
    }

    public HttpHeaderCollection? Items
    {
        get { return (HttpHeaderCollection?)ctlItems.ItemsSource; }
        set
        {
            // Clearing ItemsSource first forces a full rebind even when the same collection
            // instance is assigned again.
            ctlItems.ItemsSource = null;
            ctlItems.ItemsSource = value;
            SetAvailabilityOfControls();
        }
    }

    public IEnumerable<string> ColumnNames
    {
        get { return _columnNames; }
        set
        {
            _columnNames = value;
            // Force layout refresh to promote changed column names IEnumerable
            var itemsSource = Items;
            ctlItems.ItemsSource = null;
            ctlItems.ItemsSource = itemsSource;
        }
    }

    /// <summary>
    /// A plain EventHandler rather than INotifyPropertyChanged; it signals that any part of the
    /// header list was edited.
    /// </summary>
    public event EventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(EventArgs e)
    {
        PropertyChanged?.Invoke(this, e);
    }
}
