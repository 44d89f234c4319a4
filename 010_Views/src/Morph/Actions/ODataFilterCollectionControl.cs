/*
 * Edits an ODataFilterCollection shown in the ctlItems ItemsControl, where each filter is rendered
 * by an ODataFilterEditor named ctlFilter inside its item template. The context menu adds a filter
 * and each row's remove button deletes one; both raise PropertyChanged, as does a PropertyChanged
 * from any row. SetAvailabilityOfControls runs again when the items, the attribute list or the
 * loaded state change, keeping the head filter's operator at None and pushing the field options to
 * every editor. Apply and GetPropertyChanges work through the editors, which they look up item by
 * item.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Morph.Controls;
using Views;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Morph.Actions;


internal partial class ODataFilterCollectionControl : UserControl
{
    public static readonly DependencyProperty FirstInputProperty =
        DependencyProperty.Register(nameof(FirstInput), typeof(MetaDataset), typeof(ODataFilterCollectionControl),
            new PropertyMetadata(default(MetaDataset)));

    /// <summary>
    /// Handed by reference to each new filter's Attributes, so filters added before a
    /// SetAttributesList call keep the list that was current when they were created.
    /// </summary>
    public List<string> AttributesList = new();

    public ODataFilterCollectionControl()
    {
        InitializeComponent();
    }

    public void ShowProperties()
    {
        SetAvailabilityOfControls();
    }

    public void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        foreach (var item in Items)
        {
            // Gives null for items whose container has not been generated yet, and those rows are
            // skipped.
            var ctl = WpfUtil.FindItemControl<ODataFilterEditor>(ctlItems, item,
                "ctlFilter", true);

            ctl?.RecordChanges(propertyChanges);
        }
    }

    /// <summary>
    /// The first filter always gets the None operator, both in the data and in its editor,
    /// so after the head is removed the new first item is reset. Editors are null until the item
    /// containers exist; CtlItems_OnLoaded runs this again once they do.
    /// </summary>
    private void SetAvailabilityOfControls()
    {
        if (Items != null && Items.Count > 0)
        {
            Items[0].FilterOperator = ODataFilterOperator.None;

            foreach (var item in Items)
            {
                var ctrl = WpfUtil.FindItemControl<ODataFilterEditor>(ctlItems, item, "ctlFilter", true);

                if (Items.First() == item && ctrl != null)
                {
                    ctrl.FilterOperator = ODataFilterOperator.None;
                }

                ctrl?.SetFieldOptions(AttributesList);
                ctrl?.UpdateVisibility();
            }
        }
    }

    public void SetAttributesList(List<string> attributesList)
    {
        AttributesList = attributesList;
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Copies each editor's current state into its filter; filters with no generated editor are
    /// left as they are.
    /// </summary>
    public void Apply()
    {
        foreach (var item in Items)
        {
            var ctl = WpfUtil.FindItemControl<ODataFilterEditor>(ctlItems, item,
                "ctlFilter", true);

            ctl?.ApplyToFilter();
        }
    }

    public event EventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(EventArgs e)
    {
        PropertyChanged?.Invoke(this, e);
    }

    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {
        var menuItem = sender as MenuItem;
        var filter = new ODataFilter();

        switch (menuItem?.Tag as string)
        {
            // A match and a contains filter are simple filters comparing by Equals and by Contains;
            // a begins filter is a simple filter whose comparison the row picks (the built
            // comparisons have no starts-with).
            case "Match":
                filter.FilterType = ODataFilterType.SimpleFilter;
                filter.Condition = ODataFilterComparisonOperator.Equals;
                break;
            case "Begins":
                filter.FilterType = ODataFilterType.SimpleFilter;
                break;
            case "Contains":
                filter.FilterType = ODataFilterType.SimpleFilter;
                filter.Condition = ODataFilterComparisonOperator.Contains;
                break;
        }

        // Set for every tag, including an unrecognised one, which leaves the filter at its default
        // type and condition.
        filter.Attributes = AttributesList;

        // A filter added to an empty collection becomes the head, and the head never carries a
        // combining operator.
        if (Items.Count == 0)
        {
            filter.FilterOperator = ODataFilterOperator.None;
        }

        Items.Add(filter);
        OnPropertyChanged(EventArgs.Empty);

        SetAvailabilityOfControls();
    }

    private void btnRemove_Click(object sender, RoutedEventArgs e)
    {
        // Each row's remove button carries its own filter in Tag, so the cast needs nothing else
        // to be stored there.
        var filter = (ODataFilter)((ImageButton)sender).Tag;

        Items.Remove(filter);
        SetAvailabilityOfControls();

        OnPropertyChanged(EventArgs.Empty);
    }

    public ODataFilterCollection Items
    {
        get => (ODataFilterCollection)ctlItems.ItemsSource;
        set
        {
            // Clearing ItemsSource first makes the ItemsControl rebuild its rows even when the
            // same collection instance is assigned again.
            ctlItems.ItemsSource = null;
            ctlItems.ItemsSource = value;

            SetAvailabilityOfControls();
        }
    }

    private void CtlItems_OnLoaded(object sender, RoutedEventArgs e)
    {
        SetAvailabilityOfControls();
    }

    private void CtlItem_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Forwards a row's change to this control's listeners, passing the
        // PropertyChangedEventArgs on as plain EventArgs.
        OnPropertyChanged(e);
    }

    public MetaDataset FirstInput
    {
        get => (MetaDataset)GetValue(FirstInputProperty);
        set => SetValue(FirstInputProperty, value);
    }
}
