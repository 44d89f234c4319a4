using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions;

/// <summary>
/// Control for a single ServiceNow filter.
/// </summary>
internal partial class ServiceNowFilterControl : UserControl, System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// The data source as dependency property.
    /// </summary>
    public static readonly DependencyProperty ServiceNowFilterProperty = DependencyProperty.Register(nameof(ServiceNowFilter), typeof(ServiceNowFilter), typeof(ServiceNowFilterControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ServiceNowFilterChangedCallback));

    /// <summary>
    /// The data source as dependency property.
    /// </summary>
    public static readonly DependencyProperty AvailableFieldsProperty = DependencyProperty.Register(nameof(AvailableFields), typeof(IReadOnlyDictionary<string, string>), typeof(ServiceNowFilterControl), new PropertyMetadata(null, AvailableFieldsChangedCallback));

    /// <summary>
    /// The first input of the action.
    /// </summary>
    public static readonly DependencyProperty FirstInputProperty = DependencyProperty.Register(nameof(FirstInput), typeof(MetaDataset), typeof(ServiceNowFilterControl), new PropertyMetadata(null, FirstInputPropertyChangedCallback));

    private ServiceNowFilter _filter;

    /// <summary>
    /// Defaults to And until a filter is shown. NoOperator is only set from the bound filter.
    /// </summary>
    private ServiceNowFilterOperator _filterOperator = ServiceNowFilterOperator.And;

    public ServiceNowFilterControl()
    {
        InitializeComponent();

        // The custom condition text is never entered as a list
        ctlCustomFilterConditionText.HideListOption();
    }

    private void ShowProperties()
    {
        if (_filter == null)
        {
            return;
        }

        // The combo is initialized with the stored condition before the property setters read or
        // write it.
        cbCondition.Initialize(_filter.Condition);
        FilterType = _filter.FilterType;
        FilterOperator = _filter.FilterOperator;
        Condition = _filter.Condition;
        ComparisonValue = _filter.ComparisonValue;
        CustomFilterConditionText = _filter.CustomFilterConditionText;

        // A null stored field becomes an empty string, which selects the first field instead of
        // keeping the current selection.
        InitializeFields(_filter.SelectedField ?? string.Empty);
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Fill the combobox.
    /// </summary>
    /// <param name="selectedField">The field that shall be preselected. Pass `null` to keep the current selection, pass an empty string to select the first field.</param>
    private void InitializeFields(string selectedField = null)
    {
        // Null available fields load as an empty list.
        cbSelectedField.LoadItems(AvailableFields ?? new Dictionary<string, string>(), selectedField ?? SelectedField);
    }

    /// <summary>
    /// Returns the changes of this instance.
    /// </summary>
    /// <param name="propertyChanges">Container for aggregating changes.</param>
    public void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!SelectedField.Equals(_filter.SelectedField ?? string.Empty))
        {
            propertyChanges.AddItem(_filter, nameof(_filter.SelectedField), _filter.SelectedField, SelectedField);
        }

        if (!Condition.Equals(_filter.Condition))
        {
            propertyChanges.AddItem(_filter, nameof(_filter.Condition), _filter.Condition, Condition);
        }

        if (!ComparisonValue.Equals(_filter.ComparisonValue))
        {
            propertyChanges.AddItem(_filter, nameof(_filter.ComparisonValue), _filter.ComparisonValue, ComparisonValue);
        }

        if (!CustomFilterConditionText.Equals(_filter.CustomFilterConditionText))
        {
            propertyChanges.AddItem(_filter, nameof(_filter.CustomFilterConditionText), _filter.CustomFilterConditionText, CustomFilterConditionText);
        }

        if (!FilterOperator.Equals(_filter.FilterOperator))
        {
            propertyChanges.AddItem(_filter, nameof(_filter.FilterOperator), _filter.FilterOperator, FilterOperator);
        }
    }

    /// <summary>
    /// Apply the updated values.
    /// </summary>
    public void Apply()
    {
        _filter.FilterType = FilterType;
        _filter.SelectedField = SelectedField;
        _filter.Condition = Condition;
        _filter.ComparisonValue = ComparisonValue;
        _filter.FilterOperator = FilterOperator;
        _filter.CustomFilterConditionText = CustomFilterConditionText;
    }

    /// <summary>
    /// Enable correct controls.
    /// </summary>
    public void SetAvailabilityOfControls()
    {
        if (_filter == null)
        {
            return;
        }

        var isSimpleFilter = FilterType == ServiceNowFilterType.SimpleFilter;
        var isCustomFilter = FilterType == ServiceNowFilterType.CustomFilter;

        WpfUtil.SetVisibility(isSimpleFilter, cbSelectedField, cbCondition);
        WpfUtil.SetVisibility(isSimpleFilter && RequiresComparisonValue(), ctlComparisonValue);

        WpfUtil.SetVisibility(isCustomFilter, ctlCustomFilterConditionText);

        // The AND/OR row is hidden only for NoOperator, which is the first filter in the list.
        WpfUtil.SetVisibility(FilterOperator != ServiceNowFilterOperator.None, gridFilterOperator);
    }

    /// <summary>
    /// Determines whether a control is needed to enter a '... '.
    /// </summary>
    /// <returns>`true` if it is necessary.</returns>
    private bool RequiresComparisonValue()
    {
        // isEmpty and isNotEmpty take no operand, so the value editor is hidden for them.
        return Condition != ServiceNowFilterComparisonOperator.IsEmpty &&
               Condition != ServiceNowFilterComparisonOperator.IsNotEmpty;
    }

    #region Public Properties

    public ServiceNowFilterType FilterType { get; set; }

    public ServiceNowFilterOperator FilterOperator
    {
        get => _filterOperator;
        // Only And and Or move the option selector; NoOperator leaves the current index unchanged
        // but is still stored.
        set
        {
            _filterOperator = value;
            switch (value)
            {
                case ServiceNowFilterOperator.And:
                    opAndOrMode.SelectedOptionIndex = 0;
                    break;
                case ServiceNowFilterOperator.Or:
                    opAndOrMode.SelectedOptionIndex = 1;
                    break;
            }
        }
    }

    /// <summary>
    /// The selected field.
    /// </summary>
    public string SelectedField
    {
        // Never null; with no selection it returns an empty string, so callers can call Equals
        // directly.
        get => cbSelectedField.SelectedValue ?? string.Empty;
        set => cbSelectedField.LoadFromItems(value);
    }

    /// <summary>
    /// The select condition.
    /// </summary>
    private ServiceNowFilterComparisonOperator Condition
    {
        get => cbCondition.SelectedEnumValue<ServiceNowFilterComparisonOperator>();
        set => cbCondition.SelectedValue = value;
    }

    /// <summary>
    /// The selected comparison value.
    /// </summary>
    private TypifiedTextDate ComparisonValue
    {
        get => ctlComparisonValue.TypifiedTextDate;
        // The first input provides the columns the value editor can refer to.
        set => ctlComparisonValue.LoadTypified(value, FirstInput);
    }

    private TypifiedText CustomFilterConditionText
    {
        get => ctlCustomFilterConditionText.TypifiedText;
        set => ctlCustomFilterConditionText.SetValueWithColumns(value, FirstInput);
    }

    /// <summary>
    /// The data source.
    /// </summary>
    public ServiceNowFilter ServiceNowFilter
    {
        get => (ServiceNowFilter) GetValue(ServiceNowFilterProperty);
        set => SetValue(ServiceNowFilterProperty, value);
    }

    /// <summary>
    /// Occurs when the data source has been changed.
    /// </summary>
    /// <param name="obj">The changed object.</param>
    /// <param name="args">The property's new and changed value.</param>
    private static void ServiceNowFilterChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        ((ServiceNowFilterControl) obj).SetServiceNowFilter((ServiceNowFilter) args.NewValue);
    }

    /// <summary>
    /// Set to and show the specified data source.
    /// </summary>
    /// <param name="value">The new data source.</param>
    private void SetServiceNowFilter(ServiceNowFilter value)
    {
        // Assigning null keeps the controls showing the previous values.
        _filter = value;
        if (_filter != null)
        {
            ShowProperties();
        }
    }

    /// <summary>
    /// The available fields to be used.
    /// </summary>
    public IReadOnlyDictionary<string, string> AvailableFields
    {
        get => (IReadOnlyDictionary<string, string>) GetValue(AvailableFieldsProperty);
        set => SetValue(AvailableFieldsProperty, value);
    }

    /// <summary>
    /// Occurs when the data source has been changed.
    /// </summary>
    /// <param name="obj">The changed object.</param>
    /// <param name="args">The property's new and changed value.</param>
    private static void AvailableFieldsChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var c = (ServiceNowFilterControl) obj;

        // Ignored until a filter is bound, because ShowProperties loads the fields itself. Once
        // bound, the current selection is kept.
        if (c._filter != null)
        {
            c.InitializeFields();
        }
    }

    /// <summary>
    /// The first input of the action.
    /// </summary>
    public MetaDataset FirstInput
    {
        get => (MetaDataset) GetValue(FirstInputProperty);
        set => SetValue(FirstInputProperty, value);
    }

    /// <summary>
    /// Occurs when the data source has been changed.
    /// </summary>
    /// <param name="obj">The changed object.</param>
    /// <param name="args">The property's new and changed value.</param>
    private static void FirstInputPropertyChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var c = (ServiceNowFilterControl) obj;

        if (c._filter != null)
        {
            c.ctlComparisonValue.RefreshKnownColumns(c.FirstInput);
            c.ctlCustomFilterConditionText.LoadColumnNames(c.FirstInput);
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Called when a property value changes.
    /// </summary>
    /// <param name="propertyName">The name of the property that changed.</param>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Broadcast the change.
    /// </summary>
    /// <param name="sender">The event source.</param>
    /// <param name="e">The event data.</param>
    private void cbSelectedField_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        OnPropertyChanged(ResourceStrings.ResolveString(548644814));
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Broadcast the change.
    /// </summary>
    /// <param name="sender">The event source.</param>
    /// <param name="e">The event data.</param>
    private void cbCondition_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        OnPropertyChanged(ResourceStrings.ResolveString(548644839));
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Broadcast the change.
    /// </summary>
    /// <param name="sender">The event source.</param>
    /// <param name="e">The event data.</param>
    private void ctlComparisonValue_TypeOrValueChanged(object sender, EventArgs e)
    {
        OnPropertyChanged(ResourceStrings.ResolveString(548644740));
        SetAvailabilityOfControls();
    }

    private void ctlCustomFilterConditionText_TypeOrValueChanged(object sender, EventArgs e)
    {
        OnPropertyChanged(ResourceStrings.ResolveString(548644696));
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Broadcast the change.
    /// </summary>
    /// <param name="sender">The event source.</param>
    /// <param name="e">The event data.</param>
    private void opMode_SelectionChanged(object sender, EventArgs e)
    {
        // Index 0 maps to And and any other index to Or. The backing field is written directly, so
        // the selector is not set again from here.
        _filterOperator = opAndOrMode.SelectedOptionIndex == 0 ? ServiceNowFilterOperator.And : ServiceNowFilterOperator.Or;
        tbAndOrMode.Text = opAndOrMode.SelectedOptionText;
        OnPropertyChanged(ResourceStrings.ResolveString(548644706));
        SetAvailabilityOfControls();
    }

    #endregion
}
