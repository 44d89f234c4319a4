using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;

namespace Morph.Parameters
{
    /// <summary>
    /// Edits a check box parameter: a check box whose value is the parameter's text for checked or unchecked in its
    /// value type (text, number or boolean).
    /// </summary>
    internal class CheckBoxParameterValueControl : App.Controls.ParameterValueControl
    {
        private readonly CheckBox _chkValue;
        private CheckBoxParameterValueType _valueType = CheckBoxParameterValueType.Text;

        public CheckBoxParameterValueControl()
        {
            _chkValue = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
            _chkValue.Checked += chkValue_Changed;
            _chkValue.Unchecked += chkValue_Changed;
            Content = _chkValue;
        }

        private void chkValue_Changed(object sender, RoutedEventArgs e)
        {
            OnValueChanged(e);
        }

        /// <summary>
        /// The value type decides the text of the value; the shown check stays as it was.
        /// </summary>
        public override void SetParameterForAdditionalData(ParameterBase parameter)
        {
            base.SetParameterForAdditionalData(parameter);
            if (parameter is CheckBoxParameter checkBoxParameter)
            {
                _valueType = checkBoxParameter.ValueType;
            }
        }

        /// <summary>
        /// A value that reads as neither checked nor unchecked leaves the box unchecked.
        /// </summary>
        public override string Value
        {
            get { return CheckBoxParameter.GetStringValue(_chkValue.IsChecked == true, _valueType); }
            set { _chkValue.IsChecked = CheckBoxParameter.SafeGetBooleanValue(value) == true; }
        }
    }
}
