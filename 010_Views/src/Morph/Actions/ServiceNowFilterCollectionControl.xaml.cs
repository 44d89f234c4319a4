using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;

namespace Morph.Actions;

/// <summary>
/// Control that holds a collection of ServiceNow filters.
/// </summary>
internal partial class ServiceNowFilterCollectionControl : UserControl
{
    public ServiceNowFilterCollectionControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The available fields to be used.
    /// </summary>
    public static readonly DependencyProperty AvailableFieldsProperty = DependencyProperty.Register(nameof(AvailableFields), typeof(IReadOnlyDictionary<string, string>), typeof(ServiceNowFilterCollectionControl), new PropertyMetadata(new Dictionary<string, string>()));

    /// <summary>
    /// The first input of the action.
    /// </summary>
    public static readonly DependencyProperty FirstInputProperty = DependencyProperty.Register(nameof(FirstInput), typeof(MetaDataset), typeof(ServiceNowFilterCollectionControl), new PropertyMetadata(null));

    /// <summary>
    /// Initialize values.
    /// </summary>
    public void ShowProperties()
    {
        NormalizeFilterOperators();
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Returns the changes of this and child controls.
    /// </summary>
    /// <param name="propertyChanges">Container for aggregating changes.</param>
    public void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (Items == null)
        {
            return;
        }

        foreach (var serviceNowFilter in Items)
        {
            // Looks up the realized item control for each filter; items with no control yet are
            // skipped.
            var filterControl = WpfUtil.FindItemControl<ServiceNowFilterControl>(ctlItems, serviceNowFilter, ResourceStrings.ResolveString(548643059), true);
            filterControl?.GetPropertyChanges(propertyChanges);
        }
    }

    /// <summary>
    /// Apply the updated values.
    /// </summary>
    public void Apply()
    {
        if (Items == null)
        {
            return;
        }

        foreach (var serviceNowFilter in Items)
        {
            var filterControl = WpfUtil.FindItemControl<ServiceNowFilterControl>(ctlItems, serviceNowFilter, ResourceStrings.ResolveString(548643059), true);
            filterControl?.Apply();
        }
    }

    /// <summary>
    /// Ensures that only the first filter has no logical operator and all others are AND or OR.
    /// </summary>
    private void NormalizeFilterOperators()
    {
        if (Items == null || Items.Count == 0)
        {
            return;
        }

        Items[0].FilterOperator = ServiceNowFilterOperator.None;

        for (var i = 1; i < Items.Count; i++)
        {
            if (Items[i].FilterOperator == ServiceNowFilterOperator.None)
            {
                Items[i].FilterOperator = ServiceNowFilterOperator.And;
            }
        }
    }

    /// <summary>
    /// Call `SetAvailabilityOfControls` on all child controls.
    /// </summary>
    public void SetAvailabilityOfControls()
    {
        if (Items == null)
        {
            return;
        }

        // Normalizes before syncing, so child controls never show an operator row for the first
        // filter.
        NormalizeFilterOperators();

        foreach (var serviceNowFilter in Items)
        {
            var filterControl = WpfUtil.FindItemControl<ServiceNowFilterControl>(ctlItems, serviceNowFilter, ResourceStrings.ResolveString(548643059), true);
            if (filterControl != null)
            {
                // Pushes the normalized operator into the control, because the control keeps its
                // own copy of it.
                filterControl.FilterOperator = serviceNowFilter.FilterOperator;
                filterControl.SetAvailabilityOfControls();
            }
        }
    }

    #region Events

    /// <summary>
    /// Occurs when the property has been changed.
    /// </summary>
    public event EventHandler PropertyChanged;

    /// <summary>
    /// Called when the property has been changed.
    /// </summary>
    protected virtual void OnPropertyChanged(EventArgs e)
    {
        PropertyChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Add a filter.
    /// </summary>
    /// <param name="sender">The event source.</param>
    /// <param name="e">The event data.</param>
    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not MenuItem mi || Items == null)
        {
            return;
        }

        var newFilter = new ServiceNowFilter();

        switch (mi.Tag as string)
        {
            case "AddFilter":
                newFilter.FilterType = ServiceNowFilterType.SimpleFilter;
                break;
            case "AddQuery":
                newFilter.FilterType = ServiceNowFilterType.CustomFilter;
                break;
            default:
                // An unknown tag adds nothing and raises no change.
                return;
        }

        // The first filter added to an empty list gets NoOperator and later ones get And.
        // Normalization below enforces the same rule again.
        newFilter.FilterOperator = Items.Count == 0 ? ServiceNowFilterOperator.None : ServiceNowFilterOperator.And;

        Items.Add(newFilter);
        NormalizeFilterOperators();
        SetAvailabilityOfControls();
        OnPropertyChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Remove a filter.
    /// </summary>
    /// <param name="sender">The event source.</param>
    /// <param name="e">The event data.</param>
    private void btnRemove_Click(object sender, RoutedEventArgs e)
    {
        // The remove button's Tag holds the filter it belongs to.
        var filter = (ServiceNowFilter) ((ImageButton) sender).Tag;
        Items?.Remove(filter);
        NormalizeFilterOperators();
        SetAvailabilityOfControls();
        OnPropertyChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Ensure visibility.
    /// </summary>
    /// <param name="sender">The event source.</param>
    /// <param name="e">The event data.</param>
    private void CtlItems_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Runs again once the item containers exist, because earlier calls may have found no
        // realized controls.
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Bubles an Update event.
    /// </summary>
    /// <param name="sender">The event source.</param>
    /// <param name="e">The event data.</param>
    private void CtlItem_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        OnPropertyChanged(e);
    }

    #endregion

    #region Public Properties

    public ServiceNowFilterCollection Items
    {
        get => (ServiceNowFilterCollection) ctlItems.ItemsSource;
        set
        {
            // Clearing the source first makes the ItemsControl regenerate its item controls even
            // when the same collection is assigned again.
            ctlItems.ItemsSource = null;
            ctlItems.ItemsSource = value;

            NormalizeFilterOperators();
            SetAvailabilityOfControls();
        }
    }

    /// <summary>
    /// The available fields to be used.
    /// </summary>
    public IReadOnlyDictionary<string, string> AvailableFields
    {
        get => (IReadOnlyDictionary<string, string>) GetValue(AvailableFieldsProperty);
        // Null is stored as an empty dictionary, so child bindings never receive null.
        set => SetValue(AvailableFieldsProperty, value ?? new Dictionary<string, string>());
    }

    /// <summary>
    /// The first input of the action.
    /// </summary>
    public MetaDataset FirstInput
    {
        get => (MetaDataset) GetValue(FirstInputProperty);
        set => SetValue(FirstInputProperty, value);
    }

    #endregion
}
