/*
 * Edits one OData filter object bound through the ODataFilter dependency property, using a field
 * selector, comparison and operator boxes, a date input and a free-text input. Setting the filter
 * stores it and loads its values into the controls. Nothing is written back until PushToFilter
 * copies all six values onto the filter. RecordChanges compares the controls with the filter's
 * stored values, so it must run before PushToFilter to find any difference. FirstInput supplies
 * the dataset the date and text inputs are set against, and a new dataset reloads the controls
 * when a filter is already present.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Extensions;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;

using static Views.ResourceStrings;
namespace Views
{    
    /// <summary>
    /// Interaction logic for ODataFilterEditor.xaml
    /// </summary>
    internal sealed partial class ODataFilterEditor : UserControl, INotifyPropertyChanged
    {
        #region Constructors

        public ODataFilterEditor()
        {
            // textInput.InitializeEditor below needs the controls that InitializeComponent
            // creates.
            InitializeComponent();                        

            Loaded += OnLoaded;

            textInput.InitializeEditor();
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// The property binds two-way by default, so a binding gets the same filter object back.
        /// The callback runs on each new value and reloads the controls from it.
        /// </summary>
        public static readonly DependencyProperty ODataFilterProperty = DependencyProperty.Register(
                  GetString(-1197651506),
                  typeof(ODataFilter),
                  typeof(ODataFilterEditor),                  
                  new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                      (sender, e) =>
                      {
                          ((ODataFilterEditor)sender).SetFilter((ODataFilter)e.NewValue);
                      }));

        public static readonly DependencyProperty FirstInputProperty = DependencyProperty.Register(
            GetString(-1197651637),
            typeof(MetaDataset),
            typeof(ODataFilterEditor),
            new PropertyMetadata(
                null,
                (sender, e) =>
                {
                    var editor = (ODataFilterEditor)sender;
                    // Records for OnLoaded whether a dataset is present, then reloads so the date
                    // and text inputs are set again against the new dataset.
                    editor.hasInput = e.NewValue != null;

                    if (editor.filter != null)
                        editor.LoadFromFilter();
                }));

        #endregion

        #region Properties

        private bool hasInput;

        private ODataFilterType filterType;

        private ODataFilter filter;

        public ODataFilterType FilterType 
        {
            get { return filterType; }
            set
            {
                filterType = value;
            }
        }

        public ODataFilterOperator FilterOperator
        {
            // The option index and the enum value are treated as the same number, so the option
            // order must follow the enum order.
            get { return (ODataFilterOperator)operatorBox.SelectedOptionIndex; }
            set
            {
                operatorBox.SelectedOptionIndex = (int)value;
            }
        }

        private ODataFilterComparisonOperator GetComparisonOperator()
        {
            return comparisonBox.SelectedEnumValue<ODataFilterComparisonOperator>();
        }

        public string SelectedField 
        {
            // An unselected field reads as an empty string, never null.
            get { return fieldSelector.SelectedValue ?? string.Empty; }
            set
            {
                fieldSelector.SelectedValue = value;
            }
        }

        private void SetComparisonOperator(ODataFilterComparisonOperator value)
        {
            comparisonBox.SelectedValue = value;
        }

        public MetaDataset FirstInput 
        { 
            get { return (MetaDataset)GetValue(FirstInputProperty); }
            set
            { 
                SetValue(FirstInputProperty, value);
            }
        }
        
        private TypifiedTextDate GetComparisonValue()
        {
            return dateInput.TypifiedTextDate;
        }

        private void SetComparisonValue(TypifiedTextDate value)
        {
            dateInput.SetDate(value, FirstInput);
        }
        
        private TypifiedText GetCustomConditionText()
        {
            return textInput.TypifiedText;
        }
        
        private void SetCustomConditionText(TypifiedText value)
        {
            textInput.SetText(value, FirstInput);
        }

        public ODataFilter ODataFilter 
        {
            get { return (ODataFilter)GetValue(ODataFilterProperty); }
            set 
            {
                SetValue(ODataFilterProperty, value);
            }
        }        
              
        #endregion

        #region Methods

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loading again at Loaded time needs both a dataset and a filter. The property
            // callbacks may already have loaded the controls earlier.
            if (hasInput && filter != null)
            {
                LoadFromFilter();
            }
        }

        private void LoadFromFilter()
        {
            if (filter != null)
            {
                // The comparison box is initialized with the stored condition before
                // SetComparisonOperator selects that same value.
                comparisonBox.Initialize(filter.Condition);
                FilterType = filter.FilterType;
                FilterOperator = filter.FilterOperator;
                SelectedField = filter.SelectedField;
                SetComparisonOperator(filter.Condition);
                SetComparisonValue(filter.ComparisonValue);
                SetCustomConditionText(filter.CustomFilterConditionText);

                // Runs after every control is filled, so the layout matches the filter just
                // loaded.
                UpdateVisibility();
            }
        }

        private void SetFilter(ODataFilter value)
        {
            filter = value;

            LoadFromFilter();
        }

        public void RecordChanges(ActivityLogEntry changes) 
        {
            // The stored field is null-coalesced to match SelectedField, so a null field and an
            // empty field count as equal and record no change.
            if (!SelectedField.Equals(filter.SelectedField ?? string.Empty))
            {
                // Each differing value adds one change entry with the stored value as the old
                // value and the control's value as the new one. FilterType is not compared here.
                changes.AddChange(filter, GetString(-1197651524), filter.SelectedField, SelectedField);
            }

            if (!GetComparisonOperator().Equals(filter.Condition))
            {
                changes.AddChange(filter, GetString(-1197610579), filter.Condition, GetComparisonOperator());
            }

            if (!GetComparisonValue().Equals(filter.ComparisonValue))
            {
                changes.AddChange(filter, GetString(-1197651568), filter.ComparisonValue, GetComparisonValue());
            }

            if (!GetCustomConditionText().Equals(filter.CustomFilterConditionText))
            {
                changes.AddChange(filter, GetString(-1197651574), filter.CustomFilterConditionText, GetCustomConditionText());
            }

            if (!FilterOperator.Equals(filter.FilterOperator))
            {
                changes.AddChange(filter, GetString(-1197651862), filter.FilterOperator, FilterOperator);
            }
        }

        public void PushToFilter()
        {
            // Overwrites all six stored values, so a call to RecordChanges after this finds
            // nothing to record.
            filter.FilterType = FilterType;
            filter.SelectedField = SelectedField;
            filter.Condition = GetComparisonOperator();
            filter.ComparisonValue = GetComparisonValue();
            filter.FilterOperator = FilterOperator;
            filter.CustomFilterConditionText = GetCustomConditionText();
        }

        public void UpdateVisibility()
        {
            // Visibility reads the type and operator from the bound filter, not from the controls,
            // and a null filter throws here. Each of the three listed types shows only its own
            // group of inputs, any other type shows none of them, and layoutGrid is hidden while
            // the operator is None.
            WpfUtil.SetVisibility(filter.FilterType == ODataFilterType.Filter, fieldSelector, comparisonBox, dateInput);

            WpfUtil.SetVisibility(filter.FilterType == ODataFilterType.CustomFilter, textInput);

            WpfUtil.SetVisibility(filter.FilterType == ODataFilterType.FilterAggregateList, customInput, clearButton);

            WpfUtil.SetVisibility(filter.FilterOperator != ODataFilterOperator.None, layoutGrid);
        }

        public void SetFieldOptions(List<string> fields)
        {
            // The current selection is passed along with the new list of field names.
            fieldSelector.SetItems(fields, SelectedField);
            
            UpdateVisibility();
        }

        private void OnFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each change handler raises PropertyChanged with its own name so bound listeners can
            // react, then refreshes visibility.
            RaisePropertyChanged(GetString(-1197651875));
            UpdateVisibility();
        }

        private void OnComparisonSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaisePropertyChanged(GetString(-1197651930));
            UpdateVisibility();
        }

        private void OnDateValueChanged(object sender, System.EventArgs e)
        {
            RaisePropertyChanged(GetString(-1197651957));
            UpdateVisibility();
        }

        private void OnCustomTextChanged(object sender, System.EventArgs e)
        {
            RaisePropertyChanged(GetString(-1197651753));
            UpdateVisibility();
        }

        private void OnOperatorChanged(object sender, System.EventArgs e)
        {
            // The title mirrors the text of the chosen operator option.
            titleText.Text = operatorBox.SelectedOptionText;
            RaisePropertyChanged(GetString(-1197651799));
            UpdateVisibility();
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when nobody has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool SetField<T>(ref T field, T value, string propertyName)
        {
            // Returns false and raises nothing when the value is unchanged under the type's
            // default equality. Otherwise it assigns the value, raises the event and returns true.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        #endregion

    }
}
