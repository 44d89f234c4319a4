/*
 * Shows one ODataFilter in a XAML-defined form and copies edits back to it. The filter arrives
 * through the two-way ODataFilter dependency property, whose callback caches it in _odataFilter
 * and loads every control from it through ReverseBind_VMToView. The FirstInput dataset is passed
 * to the value inputs, and that load is repeated when the dataset changes. RecordChanges logs each
 * control value that differs from the cached filter into a NamedItemCollection, and ApplyToFilter
 * writes the values back; both expect a filter to be cached. Control events raise PropertyChanged
 * and refresh which inputs are visible.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Views { 
    internal sealed partial class ODataFilterEditor : UserControl, INotifyPropertyChanged   {
        /// <summary>
        /// True while FirstInput is non-null; OnLoaded reloads the controls only when this flag is
        /// set and a filter is cached.
        /// </summary>
        bool _initialized;

        public ODataFilterEditor() {
            InitializeComponent();

            Loaded += OnLoaded;

            customConditionInput.HideListOption();

            // The operator selector raises one event, SelectionChanged: the page hooks it to
            // OnoperatiorChanged, and the label follows it here.
            operatorSelector.SelectionChanged += ViewModelCmp_OnOptionSelectionChangedHandler;
        }

        #region Public properties

        /// <summary>
        /// Two-way by default, so a binding on ODataFilter is updated from this control without
        /// declaring TwoWay. The callback caches the value and reloads the controls.
        /// </summary>
        public static readonly DependencyProperty ODataFilterProperty 
            = DependencyProperty.Register("ODataFilter", typeof(ODataFilter), typeof(ODataFilterEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnODataFilterPropertyChanged));

        /// <summary>
        /// Cached reference to the ODataFilter property's value, kept in step by the change
        /// callback; the methods below read this field rather than calling GetValue.
        /// </summary>
        Morph.CSContracts.Actions.ODataFilter _odataFilter;
        public Morph.CSContracts.Actions.ODataFilter ODataFilter {
            get { return ((Morph.CSContracts.Actions.ODataFilter)(GetValue(ODataFilterProperty))); }
            set { SetValue(ODataFilterProperty, value); }
        }
        private static void OnODataFilterPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
            ((ODataFilterEditor)depObj).OnValueChangedPropertyODataFilter(((ODataFilter)(e.NewValue)));
        }
        private void OnValueChangedPropertyODataFilter(ODataFilter newValue) {
            _odataFilter = newValue;
            ReverseBind_VMToView();
        }

        public static readonly DependencyProperty FirstInputProperty
            = DependencyProperty.Register("FirstInput", typeof(MetaDataset), typeof(ODataFilterEditor),
                new PropertyMetadata(null, OnFirstInputPropertyChanged));

        public MetaDataset FirstInput {
            get { return ((MetaDataset)(GetValue(FirstInputProperty))); }
            set { SetValue(FirstInputProperty, value); }
        }
        /// <summary>
        /// Records whether a dataset is present. When a filter is already cached, it reloads the
        /// controls so the comparison value and custom condition inputs load against the new
        /// dataset. Setting FirstInput to null clears _initialized but still reloads if a filter is
        /// cached.
        /// </summary>
        private static void OnFirstInputPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
            ODataFilterEditor editor = (ODataFilterEditor)depObj;
            editor._initialized = e.NewValue != null;
            if (editor._odataFilter != null) {
                editor.ReverseBind_VMToView();
            }
        }

        /// <summary>
        /// Not tied to any control: it is taken from the filter on load and written back by
        /// ApplyToFilter unchanged unless a caller sets it.
        /// </summary>
        public ODataFilterType FilterType { get; set; }

        /// <summary>
        /// The enum's numeric value is used directly as the selector's option index, so the options
        /// must follow the enum's order.
        /// </summary>
        public ODataFilterOperator FilterOperator {
            get { return (ODataFilterOperator)operatorSelector.SelectedOptionIndex; }
            set { operatorSelector.SelectedOptionIndex = (int)value; }
        }
        /// <summary>
        /// Reads as an empty string when nothing is selected, which lets RecordChanges call Equals
        /// on it without a null check.
        /// </summary>
        public string SelectedField { get { return fieldSelector.SelectedValue ?? string.Empty; } set { fieldSelector.SelectedValue = value; } }

        #endregion

        /// <summary>
        /// Loads the controls again on Loaded when both a dataset and a filter are already present.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e) {
            if (_initialized && _odataFilter != null) {
                ReverseBind_VMToView();
            }
        }

        /// <summary>
        /// Loads every control from the cached filter and does nothing when none is cached. The
        /// comparison box is given the enum's options before its selection is set. The comparison
        /// value and custom condition are loaded with FirstInput as their dataset.
        /// </summary>
        void ReverseBind_VMToView() {
            if (_odataFilter != null) {
                comparisonOperatorBox.Initialize<ODataFilterComparisonOperator>(_odataFilter.Condition, null);

                FilterType = _odataFilter.FilterType;
                FilterOperator = _odataFilter.FilterOperator;
                SelectedField = _odataFilter.SelectedField;
                SetSelectedOperator(_odataFilter.Condition);
                SetComparisonValue(_odataFilter.ComparisonValue);
                SetCustomConditionText(_odataFilter.CustomFilterConditionText);

                UpdateVisibility();
            }


        }

        /// <summary>
        /// Adds an entry with the property name, old value and new value for each control that
        /// differs from the cached filter; FilterType is not compared. A null stored field is
        /// treated as empty, so a null field against no selection is not a change. Equals is called
        /// on the control values, so those and _odataFilter must be non-null.
        /// </summary>
        public void RecordChanges(NamedItemCollection changeNotifier) {
            if (!SelectedField.Equals(_odataFilter.SelectedField ?? string.Empty)) {
                changeNotifier.AddItem(_odataFilter, "SelectedField", _odataFilter.SelectedField, SelectedField);
            }

            if (!SelectedOperator.Equals(_odataFilter.Condition)) {
                changeNotifier.AddItem(_odataFilter, "Condition", _odataFilter.Condition, SelectedOperator);
            }

            if (!ComparisonValue.Equals(_odataFilter.ComparisonValue)) {
                changeNotifier.AddItem(_odataFilter, "ComparisonValue", _odataFilter.ComparisonValue,
                    ComparisonValue);
            }

            if (!CustomConditionText.Equals(_odataFilter.CustomFilterConditionText)) {
                changeNotifier.AddItem(_odataFilter, "Custom", _odataFilter.CustomFilterConditionText,
                    CustomConditionText);
            }

            if (!FilterOperator.Equals(_odataFilter.FilterOperator)) {
                changeNotifier.AddItem(_odataFilter, "FilterOperator", _odataFilter.FilterOperator,
                    FilterOperator);
            }
        }

        /// <summary>
        /// Writes every current control value, plus FilterType, into the cached filter in place,
        /// which is the same object bound through ODataFilter.
        /// </summary>
        public void ApplyToFilter() {
            _odataFilter.FilterType = FilterType;
            _odataFilter.SelectedField = SelectedField;
            _odataFilter.Condition = SelectedOperator;
            _odataFilter.ComparisonValue = ComparisonValue;
            _odataFilter.FilterOperator = FilterOperator;
            _odataFilter.CustomFilterConditionText = CustomConditionText;
        }

        /// <summary>
        /// Visibility follows the cached filter's FilterType and FilterOperator, not the current
        /// selector values, so a new operator choice changes valueGrid only after ApplyToFilter
        /// updates the filter. Simple filters show the field, comparison and date inputs, custom
        /// filters show the condition input, and groups show the secondary input and pick button.
        /// valueGrid is hidden when the operator is Or. A cached filter is required.
        /// </summary>
        public void UpdateVisibility() {
            WpfUtil.SetVisibility(_odataFilter.FilterType == ODataFilterType.SimpleFilter,
                fieldSelector, comparisonOperatorBox, dateValueInput);

            WpfUtil.SetVisibility(_odataFilter.FilterType == ODataFilterType.CustomFilter,
                customConditionInput);

            WpfUtil.SetVisibility(_odataFilter.FilterType == ODataFilterType.GroupOfFilters,
                secondaryValueInput, pickButton);

            WpfUtil.SetVisibility(_odataFilter.FilterOperator != ODataFilterOperator.Or,
                valueGrid);
        }


        /// <summary>
        /// Reloads the field options, passing the current selection along, then refreshes
        /// visibility, which needs a cached filter.
        /// </summary>
        public void SetFieldOptions(List<string> columnList) {
            fieldSelector.LoadItemsFromStrings(columnList, SelectedField, false);

            UpdateVisibility();
        }

        ODataFilterComparisonOperator SelectedOperator { get { return comparisonOperatorBox.SelectedEnumValue<ODataFilterComparisonOperator>(); } }
        void SetSelectedOperator(ODataFilterComparisonOperator value) { comparisonOperatorBox.SelectedValue = value; }

        TypifiedTextDate ComparisonValue { get { return dateValueInput.TypifiedTextDate; } }
        /// <summary>
        /// Both value inputs are loaded with FirstInput as their dataset, so their content depends
        /// on it being set first.
        /// </summary>
        void SetComparisonValue(TypifiedTextDate value) { dateValueInput.LoadTypified(value, FirstInput); }

        TypifiedText CustomConditionText { get { return customConditionInput.TypifiedText; } }
        void SetCustomConditionText(TypifiedText value) { customConditionInput.SetValueWithColumns(value, FirstInput); }





        #region Property Changes

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns and raises PropertyChanged only when the value differs under the type's default
        /// equality, and returns whether it changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, string propertyName) {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }


        /// <summary>
        /// Each handler below raises PropertyChanged under its own name, then refreshes visibility,
        /// which reads the cached filter and so needs one to be present.
        /// </summary>
        void OnComboBoxSelectionChange(object sender, SelectionChangedEventArgs e) {
            RaisePropertyChanged("ViewModel");

            UpdateVisibility();
        }

        void FieldSelect_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            RaisePropertyChanged("SelectedField");

            UpdateVisibility();
        }


        void OnoperatiorChanged(object sender, System.EventArgs e) {
            RaisePropertyChanged("FilterOperator");

            UpdateVisibility();
        }

        void OnComparisonValueChanged(object sender, System.EventArgs e) {
            RaisePropertyChanged("ComparisonValue");

            UpdateVisibility();
        }

        /// <summary>
        /// Copies the chosen operator's text into operatorLabel before notifying.
        /// </summary>
        private void ViewModelCmp_OnOptionSelectionChangedHandler(object sender, System.EventArgs e) {
            operatorLabel.Text = operatorSelector.SelectedOptionText;

            RaisePropertyChanged("Operators");

            UpdateVisibility();
        }

        #endregion

    }
}
