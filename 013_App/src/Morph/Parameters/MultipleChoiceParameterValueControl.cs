using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;

namespace App.Controls
{
    /// <summary>
    /// Edits a multiple choice parameter: a check box for each of its allowed values (shown by label); the value is
    /// the checked values joined with the parameter's separator.
    /// </summary>
    internal class MultipleChoiceParameterValueControl : ParameterValueControl
    {
        private readonly StackPanel _pnlValues;
        private ParameterValueList _values = new ParameterValueList();
        private TextSeparator _separator = new TextSeparator();
        private bool _loading;

        public MultipleChoiceParameterValueControl()
        {
            _pnlValues = new StackPanel();
            Content = new ScrollViewer { Content = _pnlValues, MaxHeight = 200, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        private void chkValue_Changed(object sender, RoutedEventArgs e)
        {
            if (!_loading)
            {
                OnValueChanged(e);
            }
        }

        /// <summary>
        /// Makes a check box for each of the parameter's values, keeping the values checked before.
        /// </summary>
        public override void SetParameterForAdditionalData(ParameterBase parameter)
        {
            base.SetParameterForAdditionalData(parameter);
            if (parameter is MultipleChoiceParameter multipleChoiceParameter)
            {
                string value = Value;
                _values = multipleChoiceParameter.Values;
                _separator = multipleChoiceParameter.Separator;
                _pnlValues.Children.Clear();
                foreach (ParameterValueListItem item in _values)
                {
                    var checkBox = new CheckBox { Content = _values.GetValueOrLabel(item.Value), Tag = item, Margin = new Thickness(0, 2, 0, 2) };
                    checkBox.Checked += chkValue_Changed;
                    checkBox.Unchecked += chkValue_Changed;
                    _pnlValues.Children.Add(checkBox);
                }
                Value = value;
            }
        }

        public override string Value
        {
            get
            {
                List<ParameterValueListItem> selected = _pnlValues.Children.OfType<CheckBox>().Where(c => c.IsChecked == true)
                    .Select(c => (ParameterValueListItem)c.Tag).ToList();
                return MultipleChoiceParameter.GetValueFromSelectedItems(selected, _separator);
            }
            set
            {
                // Each selected choice is given by its value or its label, as the parameter takes it.
                List<string> selected = string.IsNullOrEmpty(value) ? new List<string>()
                    : MultipleChoiceParameter.GetSelectedValuesFromValue(value, _separator).Select(v => _values.GetValue(v) ?? v).ToList();
                _loading = true;
                foreach (CheckBox checkBox in _pnlValues.Children.OfType<CheckBox>())
                {
                    checkBox.IsChecked = selected.Contains(((ParameterValueListItem)checkBox.Tag).Value);
                }
                _loading = false;
                OnValueChanged(System.EventArgs.Empty);
            }
        }
    }
}
