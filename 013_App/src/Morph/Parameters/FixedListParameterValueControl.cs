using System.Linq;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;

namespace App.Controls
{
    /// <summary>
    /// Edits a fixed list parameter: a drop-down of its allowed values, each shown by its label (its value when it has
    /// none).
    /// </summary>
    internal class FixedListParameterValueControl : ParameterValueControl
    {
        private readonly ComboBox _cboValue;
        private ParameterValueList _values = new ParameterValueList();

        public FixedListParameterValueControl()
        {
            _cboValue = new ComboBox { Height = 24 };
            _cboValue.SelectionChanged += cboValue_SelectionChanged;
            Content = _cboValue;
        }

        private void cboValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnValueChanged(e);
        }

        /// <summary>
        /// Lists the parameter's values, keeping the value selected before.
        /// </summary>
        public override void SetParameterForAdditionalData(ParameterBase parameter)
        {
            base.SetParameterForAdditionalData(parameter);
            if (parameter is FixedListParameter fixedListParameter)
            {
                string value = Value;
                _values = fixedListParameter.Values;
                _cboValue.ItemsSource = _values.Select(v => _values.GetValueOrLabel(v.Value)).ToList();
                Value = value;
            }
        }

        /// <summary>
        /// A value is given as the value or the label of a choice (as the parameter takes it); one that is neither
        /// selects nothing.
        /// </summary>
        public override string Value
        {
            get { return _cboValue.SelectedItem == null ? string.Empty : _values.GetValue((string)_cboValue.SelectedItem); }
            set
            {
                string choice = _values.GetValue(value);
                _cboValue.SelectedItem = choice == null ? null : _values.GetValueOrLabel(choice);
            }
        }
    }
}
