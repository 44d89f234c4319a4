/*
 * A WPF control that edits a PowerBiFilter's table, table name, value, multiple-values flag and
 * text separator. When the PowerBiFilter dependency property is set, the control caches the filter
 * and copies its fields into the editors and into two private fields. Setting FirstInput runs that
 * copy again, so the editors receive the new input. Edits stay in the control until the caller
 * runs CollectFilterChanges, which lists the differences from the filter, and SaveToFilter, which
 * writes the values back; both apply the same separator rule. The options dialog changes the flag
 * and the separator type and raises PropertyChanged for whichever of them changed.
 */
using System.Windows;
using Morph.CSContracts;
using System.Windows.Controls;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using System.ComponentModel;
using Morph.CSContracts.Actions;
using Morph.Actions.PowerBi;

namespace Views
{
    internal sealed partial class PowerBiFilterControl : UserControl, INotifyPropertyChanged
    {
        public PowerBiFilterControl()
        {
            InitializeComponent();
            _tableNameTextBox.HideListOption();
            _tableComboBox.HideListOption();
        }

        public static readonly DependencyProperty FirstInputProperty = DependencyProperty.Register(nameof(FirstInput), typeof(MetaDataset), typeof(PowerBiFilterControl), new PropertyMetadata(null, OnFirstInputChanged));

        public MetaDataset FirstInput
        {
            get => (MetaDataset)GetValue(FirstInputProperty);
            set => SetValue(FirstInputProperty, value);
        }

        bool _wiredToComputedInput;

        static void OnFirstInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PowerBiFilterControl)d;
            control._wiredToComputedInput = e.NewValue != null;

            // The copy runs only once a filter is cached; if FirstInput arrives first, the later
            // PowerBiFilter change does the copy and passes the input to the editors.
            if (control._powerBiFilter != null)
                control.SetFromFilter();
        }

        /// <summary>
        /// Because of BindsTwoWayByDefault, a binding on this property writes back to its source
        /// without the binding having to set TwoWay mode.
        /// </summary>
        public static readonly DependencyProperty PowerBiFilterProperty = DependencyProperty.Register(
            nameof(PowerBiFilter),
            typeof(PowerBiFilter),
            typeof(PowerBiFilterControl),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnPowerBiFilterChanged
            )
        );

        static void OnPowerBiFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((PowerBiFilterControl)d).OnPowerBiFilterChanged((PowerBiFilter)e.NewValue);

        /// <summary>
        /// This cache is set only by the change callback. CollectFilterChanges and SaveToFilter
        /// read it without a null check, so a filter must be assigned before either of them is
        /// called.
        /// </summary>
        PowerBiFilter _powerBiFilter;

        public PowerBiFilter PowerBiFilter
        {
            get => (PowerBiFilter)GetValue(PowerBiFilterProperty);
            set => SetValue(PowerBiFilterProperty, value);
        }

        void OnPowerBiFilterChanged(PowerBiFilter powerBiFilter)
        {
            _powerBiFilter = powerBiFilter;
            SetFromFilter();
        }

        void SetFromFilter()
        {
            // With no filter, the editors and the two fields keep their current values.
            if (_powerBiFilter != null)
            {
                SetTableName(_powerBiFilter.Name);
                SetTable(_powerBiFilter.Table);
                SetValueIn(_powerBiFilter.Value);
                SetHasMultipleValues(_powerBiFilter.MultipleValues);
                // The stored string is turned into the enum here; CollectFilterChanges and
                // SaveToFilter use TextSeparatorToString for the reverse conversion.
                SetTextSeparatorType(TextSeparator.TextSeparatorTypeFromString(_powerBiFilter.Separator));
            }
        }

        public void Refresh()
        {
        }

        public void CollectFilterChanges(NamedItemCollection changes)
        {
            // Each field that differs adds one entry made of the filter, a resolved label, the old
            // value and the new value. Equal fields add nothing, so a control with no edits adds
            // no items. object.Equals allows null on either side.
            if (!object.Equals(GetTable(), _powerBiFilter.Table))
                changes.AddItem(_powerBiFilter, ResourceStrings.ResolveString(548647704), _powerBiFilter.Table, GetTable());
            if (!object.Equals(GetTabelName(), _powerBiFilter.Name))
                changes.AddItem(_powerBiFilter, ResourceStrings.ResolveString(548613903), _powerBiFilter.Name, GetTabelName());
            if (!object.Equals(GetValueIn(), _powerBiFilter.Value))
                changes.AddItem(_powerBiFilter, ResourceStrings.ResolveString(548617303), _powerBiFilter.Value, GetValueIn());
            if (_powerBiFilter.MultipleValues != GetHasMultipleValues())
                changes.AddItem(_powerBiFilter, ResourceStrings.ResolveString(548647692), _powerBiFilter.MultipleValues, GetHasMultipleValues());

            // Without multiple values, the expected separator is the string for NoSeparator (empty), so a
            // leftover separator on the filter counts as a change. The comparison ignores case.
            // The same rule is used in SaveToFilter and must stay in sync with it.
            var separator = GetHasMultipleValues() ? TextSeparator.TextSeparatorToString(GetTextSeparatorType()) : TextSeparator.TextSeparatorToString(TextSeparatorType.NoSeparator);
            if (!StringUtil.AreStringsEqualCaseInsensitive(_powerBiFilter.Separator, separator))
                changes.AddItem(_powerBiFilter, ResourceStrings.ResolveString(548614252), _powerBiFilter.Separator, separator);
        }

        public void SaveToFilter()
        {
            _powerBiFilter.Table = GetTable();
            _powerBiFilter.Name = GetTabelName();
            _powerBiFilter.Value = GetValueIn();
            // MultipleValues must be assigned before the next line, because the separator
            // expression reads it back from the filter.
            _powerBiFilter.MultipleValues = GetHasMultipleValues();
            // The separator is stored only when multiple values are enabled; otherwise it is reset
            // to the NoSeparator string. This mirrors the comparison in CollectFilterChanges.
            _powerBiFilter.Separator = _powerBiFilter.MultipleValues ? TextSeparator.TextSeparatorToString(GetTextSeparatorType()) : TextSeparator.TextSeparatorToString(TextSeparatorType.NoSeparator);
        }

        TypifiedText GetTabelName() => _tableNameTextBox.TypifiedText;
        void SetTableName(TypifiedText value) => _tableNameTextBox.SetValueWithColumns(value, FirstInput);

        TypifiedText GetTable() => _tableComboBox.TypifiedText;
        void SetTable(TypifiedText value) => _tableComboBox.SetValueWithColumns(value, FirstInput);

        TypifiedTextNumberDate GetValueIn() => ValueEditor.TypifiedTextNumberDate;
        void SetValueIn(TypifiedTextNumberDate value) => ValueEditor.BindValue(value, FirstInput);

        /// <summary>
        /// The flag and the separator type exist only in these fields, not in any visible editor;
        /// SetFromFilter and the options dialog are the only things that write them.
        /// </summary>
        bool _hasMultipleValues;
        bool GetHasMultipleValues() => _hasMultipleValues;
        void SetHasMultipleValues(bool _) => _hasMultipleValues = _;

        TextSeparatorType _textSeparatorType;
        TextSeparatorType GetTextSeparatorType() => _textSeparatorType;
        void SetTextSeparatorType(TextSeparatorType _) => _textSeparatorType = _;

        /// <summary>
        /// Each editor handler raises a notification with a resolved property name and then calls
        /// Refresh, whose body is empty.
        /// </summary>
        void OnValueChanged(object sender, System.EventArgs e)
        {
            RaisePropertyChanged(ResourceStrings.ResolveString(548647735));
            Refresh();
        }

        void OnEditorValueChanged(object sender, System.EventArgs e)
        {
            RaisePropertyChanged(ResourceStrings.ResolveString(548647633));
            Refresh();
        }

        void OptionsButtonClick(object sender, RoutedEventArgs e)
        {
            var multiValue = GetHasMultipleValues();
            var textSeparatorType = GetTextSeparatorType();
            var window = Window.GetWindow(this);

            // Both values go in and come back through ref. A true result means the user accepted
            // the dialog.
            if (PowerBiFilterOptionsDialog.ShowDialog(ref multiValue, ref textSeparatorType, window))
            {
                // The comparisons must happen before the setters run, because afterwards the
                // getters return the new values. For example, if the flag goes from false to true
                // and the separator is unchanged, only the first notification is raised.
                var multiValueChanged = GetHasMultipleValues() != multiValue;
                var textSeparatorTypeChanged = GetTextSeparatorType() != textSeparatorType;

                SetHasMultipleValues(multiValue);
                SetTextSeparatorType(textSeparatorType);

                if (multiValueChanged)
                    RaisePropertyChanged(ResourceStrings.ResolveString(548647692));
                if (textSeparatorTypeChanged)
                    RaisePropertyChanged(ResourceStrings.ResolveString(548614252));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, the null-conditional call does nothing.
        /// </summary>
        void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
