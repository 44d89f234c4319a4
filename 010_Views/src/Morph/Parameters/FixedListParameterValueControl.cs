using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;

namespace Morph.Parameters
{
    /// <summary>
    /// The value editor of a fixed list parameter in the desktop's parameter lists (ParameterValuesControl,
    /// AssetParameterEditor, ParameterPanel): a drop-down of the parameter's allowed values, each shown by its label
    /// (its value when it has none).
    /// </summary>
    internal sealed class FixedListParameterValueControl : ParameterEditorBase2
    {
        private readonly ComboBox cboValue;
        private ParameterValueList values = new ParameterValueList();
        private bool loading;

        public FixedListParameterValueControl()
        {
            cboValue = new ComboBox { Height = 24, Margin = new Thickness(0, 5, 0, 5) };
            cboValue.SelectionChanged += CboValue_SelectionChanged;
            BuildLayout(true, cboValue);
        }

        private void CboValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (loading)
            {
                return;
            }
            // As the other value editors do, the choice is written into the parameter (the parameter values panel
            // reads the parameters, not the editor).
            if (Parameter != null)
            {
                Parameter.Value = Value;
            }
            OnChanged(e);
        }

        /// <summary>
        /// Lists the values of a fixed list parameter, keeping the value selected before.
        /// </summary>
        private void LoadValues(ParameterBase source)
        {
            if (source is FixedListParameter fixedListParameter)
            {
                string value = Value;
                values = fixedListParameter.Values;
                cboValue.ItemsSource = values.Select(v => values.GetValueOrLabel(v.Value)).ToList();
                Value = value;
            }
        }

        public override void SetParameterForAdditionalData(ParameterBase additionalParameter)
        {
            LoadValues(additionalParameter);
        }

        public override ParameterBase Parameter
        {
            get => base.Parameter;
            set
            {
                loading = true;
                base.Parameter = value;
                LoadValues(value);
                // The parameter's value is shown, as the other value editors show it.
                if (value != null)
                {
                    Value = value.Value;
                }
                loading = false;
            }
        }

        /// <summary>
        /// A value is given as the value or the label of a choice (as the parameter takes it); one that is neither
        /// selects nothing.
        /// </summary>
        public override string Value
        {
            get => cboValue.SelectedItem == null ? string.Empty : values.GetValue((string)cboValue.SelectedItem);
            set
            {
                string choice = values.GetValue(value);
                cboValue.SelectedItem = choice == null ? null : values.GetValueOrLabel(choice);
            }
        }

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                cboValue.IsEnabled = !value;
            }
        }
    }
}
