/*
 * A user control that edits one ODataFilter. Depending on the filter type it shows a column
 * comparison, a custom filter text or a query expression. The filter arrives through the two-way
 * bindable ODataFilter dependency property and is stored in AbstractActionParameter, and
 * Initialize copies its fields into the controls. FirstInput supplies the dataset for the value
 * boxes and re-runs Initialize whenever it changes. ValidateFilter, CollectPropertyChanges and
 * SaveToFilter read the controls back. UpdateVisibility shows only the controls for the current
 * type and operator, and the selection and text handlers raise PropertyChanged and refresh it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace App.Dialogs
{
    /// <summary>
    /// Interaction logic for ODataFilterEditor.xaml
    /// </summary>
    internal sealed partial class ODataFilterEditor : UserControl, INotifyPropertyChanged
    {
        public ODataFilterEditor()
        {
            InitializeComponent();
            // On load, Initialize runs again when both a dataset and a filter are already set, so
            // values assigned before loading reach the controls.
            this.Loaded += (sender, e) =>
            {
                if (_hasData && AbstractActionParameter != null)
                {
                    Initialize();
                }
            };
            // The custom filter text box is shown without its own label.
            textValueBox.HideLabel();
        }

		/// <summary>     
		/// <see cref="DependencyProperty"/> for the edited filter.
		/// </summary>
		public static readonly DependencyProperty ODataFilterProperty = DependencyProperty.Register("ODataFilter",
			typeof(ODataFilter),
			typeof(ODataFilterEditor),
			new FrameworkPropertyMetadata(default(ODataFilter),
				FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				OnODataFilterChanged));

        /// <summary>
        /// First input
        /// </summary>
        public MetaDataset FirstInput
        {
            get => (MetaDataset)GetValue(FirstInputProperty);
            set => SetValue(FirstInputProperty, value);
        }

        // Using a DependencyProperty as the backing store for FirstInput.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FirstInputProperty =
            DependencyProperty.Register("FirstInput", typeof(MetaDataset), typeof(ODataFilterEditor), new PropertyMetadata(default(MetaDataset), OnFirstInputChanged));

        /// <summary>
        /// True while FirstInput is non-null; only the Loaded handler reads it.
        /// </summary>
        private bool _hasData;

        private static void OnFirstInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ODataFilterEditor)d;
            // When a filter is already present, re-initializing passes the new dataset to the
            // value boxes. With no filter, nothing else happens yet.
            c._hasData = e.NewValue != null;
            if (c.AbstractActionParameter != null)
            {
                c.Initialize();
            }
        }


		/// <summary>     
		/// Gets or sets the edited filter.
		/// </summary>
		public ODataFilter ODataFilter
		{
			get { return (ODataFilter)GetValue(ODataFilterProperty); }
            set { SetValue(ODataFilterProperty, value); }
		}

		private static void OnODataFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ODataFilterEditor)d).OnODataFilterChanged((ODataFilter)e.NewValue);
		}

		/// <summary>
		/// The filter is replaced on every change, including to null. Initialize then does nothing
		/// for null but keeps the controls' previous values.
		/// </summary>
		private void OnODataFilterChanged(ODataFilter newODataFilter)
		{
            AbstractActionParameter = newODataFilter;
			Initialize();
        }

        /// <summary>
        /// The filter being edited; it is set only through changes to the ODataFilter property.
        /// </summary>
        private ODataFilter AbstractActionParameter { get; set; }

		/// <summary>
		/// Kept apart from the controls: Initialize loads it and SaveToFilter writes it back. Its
		/// setter raises no PropertyChanged.
		/// </summary>
		private ODataFilterType _FilterType;

		public ODataFilterType FilterType
		{
			get { return _FilterType; }
			set
			{
				_FilterType = value;
			}
		}

		public ODataFilterOperator FilterOperator
        {
			// The selector index maps straight onto ODataFilterOperator, so the selector's item
			// order must match the enum's values.
			get { return (ODataFilterOperator)operatorSelector.SelectedIndex; }
			set
			{
				operatorSelector.SelectedIndex = (int)value;
			}
		}

		public string ComparisonField
        {
			get
            {
				// A null selection reads as an empty string. CollectPropertyChanges compares it
				// with SelectedField ?? empty string, so null and empty count as the same.
				return fieldSelector.SelectedValue ?? string.Empty;
            }

			set
            {
				fieldSelector.SelectedValue = value;
            }
        }

        private ODataFilterComparisonOperator GetComparisonOperator()
        {
            var o = operatorComboBox.SelectedEnumValue<ODataFilterComparisonOperator>();
            return o;
        }

        private void SetComparisonOperator(ODataFilterComparisonOperator comparison)
        {
             // Stores the enum value itself as the selection, in contrast to the index mapping
             // used for FilterOperator.
             operatorComboBox.SelectedValue = comparison;
        }

        private TypifiedTextDate GetComparisonValue()
        {
			return dateValueBox.TypifiedTextDate;
		}

        private void SetComparisonValue(TypifiedTextDate value)
        {
			// The date box gets FirstInput along with the value, for its column choices.
			dateValueBox.SetValueAndColumns(value, FirstInput);
		}

		private TypifiedText GetCustomFilterCondition()
		{
			return textValueBox.TypifiedText;
		}

		private void SetCustomFilterCondition(TypifiedText value)
		{
			// Like the date box, the text box is initialized with FirstInput as its dataset.
			textValueBox.Initialize(value, FirstInput);
		}

		/// <summary>
		/// Determines if the data input is valid.
		/// Asserts that all required inputs are filled.
		/// </summary>
		/// <returns></returns>
		public bool ValidateFilter(Action setFocus)
		{
			// Only the control that the filter type shows is required, and it gets focus when
			// empty. Query needs nothing, and any other type throws ArgumentOutOfRangeException.
			switch (AbstractActionParameter.FilterType)
			{
                case ODataFilterType.Column:
					if (!fieldSelector.ValidateRequired(StringTable.Get(1113274480), null))
					{
						fieldSelector.Focus();
						return false;
					}
					return true;

				case ODataFilterType.CustomFilter:
					if (!textValueBox.ValidateRequired("customFilterUC", null))
					{
						textValueBox.FocusInput();
						return false;
					}
					return true;

                case ODataFilterType.Query:
					return true;

                default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public void CollectPropertyChanges(PropertyChangeList changeTracker)
		{
			// Every field is compared whatever the filter type. Each difference is tracked as old
			// value then new value.
			if (!ComparisonField.Equals(AbstractActionParameter.SelectedField ?? string.Empty))
			{
				changeTracker.TrackAdd(AbstractActionParameter, nameof(AbstractActionParameter.SelectedField),
										AbstractActionParameter.SelectedField, ComparisonField);
			}
			if (!GetComparisonOperator().Equals(AbstractActionParameter.Condition))
			{
				changeTracker.TrackAdd(AbstractActionParameter, nameof(AbstractActionParameter.Condition),
										AbstractActionParameter.Condition, GetComparisonOperator());
			}
			if (!GetComparisonValue().Equals(AbstractActionParameter.ComparisonValue))
			{
				changeTracker.TrackAdd(AbstractActionParameter, nameof(AbstractActionParameter.ComparisonValue),
										AbstractActionParameter.ComparisonValue, GetComparisonValue());
			}
			if (!GetCustomFilterCondition().Equals(AbstractActionParameter.CustomFilterConditionText))
			{
				changeTracker.TrackAdd(AbstractActionParameter, nameof(AbstractActionParameter.CustomFilterConditionText),
										AbstractActionParameter.CustomFilterConditionText, GetCustomFilterCondition());
			}
			if (!FilterOperator.Equals(AbstractActionParameter.FilterOperator))
			{
				changeTracker.TrackAdd(AbstractActionParameter, nameof(AbstractActionParameter.FilterOperator),
					AbstractActionParameter.FilterOperator, FilterOperator);
			}
		}

		public void SaveToFilter()
		{
			// All fields are copied regardless of filter type, so values in hidden controls are
			// saved too.
			AbstractActionParameter.FilterType = FilterType;
			AbstractActionParameter.SelectedField = ComparisonField;
			AbstractActionParameter.Condition = GetComparisonOperator();
			AbstractActionParameter.ComparisonValue = GetComparisonValue();
            AbstractActionParameter.FilterOperator = FilterOperator;
			AbstractActionParameter.CustomFilterConditionText = GetCustomFilterCondition();
        }

		private void Initialize()
		{
			if (AbstractActionParameter != null)
			{
				// The comparison combo is filled with the enum values and given the stored
				// condition before the other controls are set.
				operatorComboBox.Initialize<ODataFilterComparisonOperator>(AbstractActionParameter.Condition, null);
				FilterType = AbstractActionParameter.FilterType;
				FilterOperator = AbstractActionParameter.FilterOperator;
				// This selection may come before the field list exists. SetFieldChoices later
				// passes the current ComparisonField as the value to keep.
				ComparisonField = AbstractActionParameter.SelectedField;
				SetComparisonOperator(AbstractActionParameter.Condition);
				SetComparisonValue(AbstractActionParameter.ComparisonValue);
				SetCustomFilterCondition(AbstractActionParameter.CustomFilterConditionText);
				UpdateVisibility();
			}
		}

        public void SetFieldChoices(List<string> columns)
        {
            // Reloads the field list while keeping the current ComparisonField selected.
            this.fieldSelector.Set(columns, this.ComparisonField, false);
            UpdateVisibility();
		}

        public void UpdateVisibility()
        {
            // Each group shows only for its own filter type, so for a known type exactly one of
            // the three groups is visible.
            WpfUtil.SetVisibility(
                AbstractActionParameter.FilterType == ODataFilterType.Column,
                new UIElement[] { fieldSelector, operatorComboBox, dateValueBox });
            WpfUtil.SetVisibility(
                AbstractActionParameter.FilterType == ODataFilterType.CustomFilter,
                new UIElement[] { textValueBox });
            WpfUtil.SetVisibility(
                AbstractActionParameter.FilterType == ODataFilterType.Query,
                new UIElement[] { expressionPanel, clearButton });

            // The whole rootGrid is hidden when the operator is FilterFields, whatever the filter
            // type.
            WpfUtil.SetVisibility(
                AbstractActionParameter.FilterOperator != ODataFilterOperator.FilterFields,
                new UIElement[] { rootGrid });
        }

        #region Local events

        /// <summary>
        /// Each handler below raises PropertyChanged and refreshes visibility, since the operator
        /// choice can hide the whole grid.
        /// </summary>
        private void rbFilterOperator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(FilterOperator));
            this.UpdateVisibility();
        }

        private void cmbComparisonField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(ComparisonField));
            this.UpdateVisibility();
        }

        private void cmbComparison_SelectionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(ComparisonField));
            this.UpdateVisibility();
        }

        private void comparisonValueUC_TextChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(ComparisonField));
            this.UpdateVisibility();
        }

        private void customFilterUC_TextChanged(object sender, EventArgs e)
        {
            // The summary text mirrors the selected operator's text whenever the custom filter
            // text changes.
            this.summaryText.Text = operatorSelector.SelectedText;
            RaisePropertyChanged(nameof(ComparisonField));
            this.UpdateVisibility();
        }

        #endregion Local events

        #region IPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event if needed.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers, this does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Checks if a property already matches a desired value.  Sets the property and
        /// notifies listeners only when necessary.
        /// </summary>
        /// <typeparam name="T">(inferred) Type of the property.</typeparam>
        /// <param name="storage">Reference to a property with both getter and setter.</param>
        /// <param name="value">Desired value for the property.</param>
        /// <param name="propertyName">Name of the property used to notify listeners.</param>
        /// <returns>True if the value was changed, false if the existing value matched the
        /// desired value.</returns>
        protected bool SetProperty<T>(ref T storage, T value, string propertyName)
        {
            // An equal value returns false without notifying. For example, setting storage 3 to 3
            // raises nothing, while setting it to 4 stores 4, raises the event and returns true.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        #endregion IPropertyChanged

    }
}
