using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;

namespace Morph.Parameters
{
    /// <summary>
    /// The value editor of a multiple choice parameter in the desktop's parameter lists (ParameterValuesControl,
    /// AssetParameterEditor, ParameterPanel): a check box for each of its allowed values (shown by label); the value
    /// is the checked values joined with the parameter's separator.
    /// </summary>
    internal sealed class MultipleChoiceParameterValueControl : ParameterEditorBase2
    {
        private readonly StackPanel pnlValues;
        private ParameterValueList values = new ParameterValueList();
        private TextSeparator separator = new TextSeparator();
        private bool loading;

        public MultipleChoiceParameterValueControl()
        {
            pnlValues = new StackPanel();
            BuildLayout(true, new ScrollViewer { Content = pnlValues, MaxHeight = 200, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        }

        private void ChkValue_Changed(object sender, RoutedEventArgs e)
        {
            if (!loading)
            {
                // As the other value editors do, the choice is written into the parameter (the parameter values
                // panel reads the parameters, not the editor).
                if (Parameter != null)
                {
                    Parameter.Value = Value;
                }
                OnChanged(e);
            }
        }

        /// <summary>
        /// Makes a check box for each value of a multiple choice parameter, keeping the values checked before.
        /// </summary>
        private void LoadValues(ParameterBase source)
        {
            if (source is MultipleChoiceParameter multipleChoiceParameter)
            {
                string value = Value;
                values = multipleChoiceParameter.Values;
                separator = multipleChoiceParameter.Separator;
                pnlValues.Children.Clear();
                foreach (ParameterValueListItem item in values)
                {
                    var checkBox = new CheckBox { Content = values.GetValueOrLabel(item.Value), Tag = item, Margin = new Thickness(0, 2, 0, 2), IsEnabled = !IsReadOnly };
                    checkBox.Checked += ChkValue_Changed;
                    checkBox.Unchecked += ChkValue_Changed;
                    pnlValues.Children.Add(checkBox);
                }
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
                base.Parameter = value;
                LoadValues(value);
                // The parameter's value is shown, as the other value editors show it.
                if (value != null)
                {
                    Value = value.Value;
                }
            }
        }

        public override string Value
        {
            get
            {
                List<ParameterValueListItem> selected = pnlValues.Children.OfType<CheckBox>().Where(c => c.IsChecked == true)
                    .Select(c => (ParameterValueListItem)c.Tag).ToList();
                return MultipleChoiceParameter.GetValueFromSelectedItems(selected, separator);
            }
            set
            {
                // Each selected choice is given by its value or its label, as the parameter takes it.
                List<string> selected = string.IsNullOrEmpty(value) ? new List<string>()
                    : MultipleChoiceParameter.GetSelectedValuesFromValue(value, separator).Select(v => values.GetValue(v) ?? v).ToList();
                loading = true;
                foreach (CheckBox checkBox in pnlValues.Children.OfType<CheckBox>())
                {
                    checkBox.IsChecked = selected.Contains(((ParameterValueListItem)checkBox.Tag).Value);
                }
                loading = false;
            }
        }

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                foreach (CheckBox checkBox in pnlValues.Children.OfType<CheckBox>())
                {
                    checkBox.IsEnabled = !value;
                }
            }
        }
    }
}
