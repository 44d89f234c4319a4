/*
 * A WPF editor for one PowerBi filter: table and name text boxes, a value box, and an options
 * dialog for the multiple-values flag and the separator. Assigning the Filter dependency property
 * stores the filter and copies its fields into the editors. Changing the dataset property reloads
 * them, so each editor receives the new dataset. CollectPropertyChanges records each field whose
 * editor differs from the filter, and ApplyChanges then writes the editors back into that same
 * filter object. Edits in the text boxes and confirmed option changes raise PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Morph.Actions.PowerBi;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    internal sealed partial class PowerBiFilterControl : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// These two options live only in fields, not in controls; only LoadFilter and the options
        /// dialog change them.
        /// </summary>
        private bool _multipleValues;
        private TextSeparatorType _separator;
        /// <summary>
        /// Set whenever the dataset property changes: true for a non-null dataset.
        /// </summary>
        private bool _hasInput;
        /// <summary>
        /// The filter being edited; ApplyChanges changes this object in place rather than replacing
        /// it.
        /// </summary>
        private PowerBiFilter _filter;

        public PowerBiFilterControl()
        {
            InitializeComponent();
            NameBox.xxs();
            TableBox.xxs();
        }

        /// <summary>
        /// Two-way by default, so a binding to this property writes back without an explicit
        /// binding mode.
        /// </summary>
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register(LocalizedText.htr(-1438973804), typeof(PowerBiFilter), typeof(PowerBiFilterControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFilterChanged));
        public static readonly DependencyProperty DatasetProperty = DependencyProperty.Register(LocalizedText.htr(-1438969028), typeof(MetaDataset), typeof(PowerBiFilterControl), new PropertyMetadata(null, OnDatasetChanged));

        private void LoadFilter()
        {
            if (_filter != null)
            {
                SetName(_filter.Name);
                SetTable(_filter.Table);
                SetFilterValue(_filter.Value);
                SetMultipleValues(_filter.MultipleValues);
                // The filter keeps the separator as a string; it is converted to the enum here and
                // back to a string on save.
                SetSeparator(Morph.CSContracts.Actions.TextSeparator.TextSeparatorTypeFromString(_filter.Separator));
            }
        }

        public void RefreshState()
        {
        }

        /// <summary>
        /// Call this before ApplyChanges, while the filter still holds the old values, because each
        /// entry records both the old value and the new one. The filter must already be assigned.
        /// </summary>
        public void CollectPropertyChanges(ChangeCollector changes)
        {
            if (!Equals(GetTable(), _filter.Table))
                changes.jeu(_filter, LocalizedText.htr(-1438973728), _filter.Table, GetTable());
            if (!Equals(GetName(), _filter.Name))
                changes.jeu(_filter, LocalizedText.htr(-1438933769), _filter.Name, GetName());
            if (!Equals(GetFilterValue(), _filter.Value))
                changes.jeu(_filter, LocalizedText.htr(-1438937169), _filter.Value, GetFilterValue());
            if (_filter.MultipleValues != GetMultipleValues())
                changes.jeu(_filter, LocalizedText.htr(-1438973708), _filter.MultipleValues, GetMultipleValues());
            // With multiple values off, the default separator's string is compared instead of the
            // chosen one; a stored separator that differs only in letter case counts as unchanged.
            string separator = GetMultipleValues() ? Morph.CSContracts.Actions.TextSeparator.TextSeparatorToString(GetSeparator()) : Morph.CSContracts.Actions.TextSeparator.TextSeparatorToString(default(TextSeparatorType));
            if (!Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(_filter.Separator, separator))
                changes.jeu(_filter, LocalizedText.htr(-1438940268), _filter.Separator, separator);
        }

        public void ApplyChanges()
        {
            _filter.Table = GetTable();
            _filter.Name = GetName();
            _filter.Value = GetFilterValue();
            _filter.MultipleValues = GetMultipleValues();
            // This uses the same normalization as CollectPropertyChanges, so the recorded change
            // and the written value agree.
            _filter.Separator = _filter.MultipleValues ? Morph.CSContracts.Actions.TextSeparator.TextSeparatorToString(GetSeparator()) : Morph.CSContracts.Actions.TextSeparator.TextSeparatorToString(default(TextSeparatorType));
        }

        private TypifiedText GetName()
        {
            return NameBox.TypifiedText;
        }

        private void SetName(TypifiedText value)
        {
            // The current dataset from FirstInput is passed along with the value; this is why a
            // dataset change reloads the filter.
            NameBox.xxn(value, FirstInput);
        }

        private TypifiedText GetTable()
        {
            return TableBox.TypifiedText;
        }

        private void SetTable(TypifiedText value)
        {
            TableBox.xxn(value, FirstInput);
        }

        private TypifiedTextNumberDate GetFilterValue()
        {
            return ValueBox.TypifiedTextNumberDate;
        }

        private void SetFilterValue(TypifiedTextNumberDate value)
        {
            ValueBox.uea(value, FirstInput);
        }

        private bool GetMultipleValues()
        {
            return _multipleValues;
        }

        private void SetMultipleValues(bool value)
        {
            _multipleValues = value;
        }

        private TextSeparatorType GetSeparator()
        {
            return _separator;
        }

        private void SetSeparator(TextSeparatorType value)
        {
            _separator = value;
        }

        private static void OnFilterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((PowerBiFilterControl)sender).SetFilter((PowerBiFilter)e.NewValue);
        }

        public MetaDataset FirstInput
        {
            get { return (MetaDataset)GetValue(DatasetProperty); }
            set { SetValue(DatasetProperty, value); }
        }

        private static void OnDatasetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PowerBiFilterControl control = (PowerBiFilterControl)sender;
            control._hasInput = e.NewValue != null;
            // Reloading pushes every field through the setters again with the new dataset; before
            // a filter is assigned, there is nothing to load.
            if (control._filter != null)
                control.LoadFilter();
        }

        public PowerBiFilter PowerBiFilter
        {
            get { return (PowerBiFilter)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        private void SetFilter(PowerBiFilter value)
        {
            _filter = value;
            LoadFilter();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnShowOptionsClick(object sender, RoutedEventArgs e)
        {
            bool multipleValues = GetMultipleValues();
            TextSeparatorType separator = GetSeparator();
            // The dialog edits copies of the values; the fields change only when it returns true.
            if (PowerBiFilterOptionsDialog.ShowDialog(ref multipleValues, ref separator, Window.GetWindow(this)))
            {
                // The change flags must be computed before the setters run, or every comparison
                // would see equal values and no notification would fire.
                bool multipleValuesChanged = GetMultipleValues() != multipleValues;
                bool separatorChanged = GetSeparator() != separator;
                SetMultipleValues(multipleValues);
                SetSeparator(separator);
                if (multipleValuesChanged)
                    OnPropertyChanged(LocalizedText.htr(-1438973708));
                if (separatorChanged)
                    OnPropertyChanged(LocalizedText.htr(-1438940268));
            }
        }

        private void OnTableTextChanged(object sender, EventArgs e)
        {
            // The property name passed is localized text, so listeners must compare against the
            // same lookup.
            OnPropertyChanged(LocalizedText.htr(-1438973745));
            RefreshState();
        }

        private void OnNameTextChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(LocalizedText.htr(-1438973655));
            RefreshState();
        }
    }
}
