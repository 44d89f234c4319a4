using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions;

/// <summary>
/// Interaction logic for PowerBiFilterCollectionControl.xaml
/// </summary>
internal partial class PowerBiFilterCollectionControl
{
    #region Fields and properties

    public static readonly DependencyProperty FirstInputProperty = DependencyProperty.Register(
        nameof(FirstInput), typeof(MetaDataset), typeof(PowerBiFilterCollectionControl), new PropertyMetadata(default(MetaDataset)));

    #endregion

    public PowerBiFilterCollectionControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Shows the property values that come with the action
    /// </summary>
    public void ShowProperties()
    {
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Gets the property changes made to the action
    /// </summary>
    /// <param name="propertyChanges">Structure to place the property changes in</param>
    public void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        // Items is read from ItemsSource, so this throws if no collection has been assigned yet.
        foreach (PowerBiFilter item in Items)
        {
            // Item controls are looked up per data item; an item whose container is not generated
            // (for example, not yet loaded) yields null and is skipped.
            var ctlItem = WpfUtil.FindItemControl<PowerBiFilterControl>(ctlItems, item);
            ctlItem?.CollectFilterChanges(propertyChanges);
        }
    }
        
    private void SetAvailabilityOfControls()
    {
        // An unassigned or empty collection leaves nothing to refresh.
        if (Items != null && Items.Count > 0)
        {
            foreach (PowerBiFilter item in Items)
            {
                var ctlItem = WpfUtil.FindItemControl<PowerBiFilterControl>(ctlItems, item);
                ctlItem?.Refresh();
            }
        }
    }

    /// <summary>
    /// Applies the values shown in the UI of each filter to the underlying filter
    /// </summary>
    public void Apply()
    {
        foreach (PowerBiFilter item in Items)
        {
            var ctlItem = WpfUtil.FindItemControl<PowerBiFilterControl>(ctlItems, item);
            ctlItem?.SaveToFilter();
        }
    }

    /// <summary>
    /// Occurs when the filter collection or one of its items has been changed
    /// </summary>
    public event EventHandler PropertyChanged;

    ///  <summary>
    ///  Occurs when the filter collection or one of its items has been changed
    ///  </summary>
    ///  <param name="e">The event data</param>
    protected virtual void OnPropertyChanged(EventArgs e)
    {
        PropertyChanged?.Invoke(this, e);
    }

    private void btnAdd_Click(object sender, RoutedEventArgs e)
    {
        // Add the item to the list
        Items.Add(new PowerBiFilter());

        // Refresh runs before raising the change so listeners see item controls already updated.
        SetAvailabilityOfControls();
        OnPropertyChanged(EventArgs.Empty);
    }

    private void btnRemove_Click(object sender, RoutedEventArgs e)
    {
        // The remove button carries its filter in Tag; the cast assumes every remove button's Tag
        // is a PowerBiFilter.
        PowerBiFilter item = (PowerBiFilter)((ImageButton)sender).Tag;
        Items.Remove(item);
        SetAvailabilityOfControls();
        OnPropertyChanged(EventArgs.Empty);
    }

    public PowerBiFilterCollection Items
    {
        get => (PowerBiFilterCollection)ctlItems.ItemsSource;

        set
        {
            // Clearing ItemsSource first makes the ItemsControl rebuild its item containers even
            // when the same collection instance is assigned again.
            ctlItems.ItemsSource = null;
            ctlItems.ItemsSource = value;
            // Item controls may not be generated yet here; the Loaded handler repeats the refresh
            // once they exist.
            SetAvailabilityOfControls();
        }
    }

    private void CtlItems_OnLoaded(object sender, RoutedEventArgs e)
    {
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Forwards an item's change notification so listeners only need to subscribe to the collection
    /// control.
    /// </summary>
    private void CtlItem_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(e);
    }

    public MetaDataset FirstInput
    {
        get => (MetaDataset)GetValue(FirstInputProperty);
        set => SetValue(FirstInputProperty, value);
    }
}
