/*
 * Edits a check-box parameter with two selectors: BooleanSelector, where index 1 means checked,
 * and ValueTypeSelector, whose index is cast to CheckBoxParameterValueType. LoadFromParameter
 * fills both selectors from the parameter. SaveToParameter writes them back as the value type plus
 * a lowercase true/false string. DiffersFrom compares the same two values to detect unsaved edits,
 * and changing a selection refreshes the summary, description and value texts from the chosen
 * value type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;


namespace Editors
{
    /// <summary>
    ///   Interaction logic for CheckBoxParameterEditor.xaml
    /// </summary>
    internal sealed partial class CheckBoxParameterEditor
    {
        public CheckBoxParameterEditor()
        {
            InitializeComponent();
        }


        /// <summary>
        ///   NON-localized string for the selected value.
        /// </summary>
        public override string Value
        {
            get
            {
                // Any index other than 1, including 0 or no selection, reads as false.
                return BooleanSelector.SelectedIndex == 1
                    ? Strings.TrueLowerCase
                    : Strings.FalseLowerCase;
            }

            set
            {
                // Only an exact match with the lowercase true string selects index 1, so any other
                // text, including a differently cased "True", selects false.
                BooleanSelector.SelectedIndex = value == Strings.TrueLowerCase ? 1 : 0;
            }
        }


        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The summary is the value type's enum description, lowercased and wrapped in
            // parentheses, and the description reuses it verbatim.
            SummaryText.Text = StringUtil.InParentheses(
                EnumUtil.GetEnumDescription(GetValueType()).ToLower());

            DescriptionText.Text = SummaryText.Text;

            ValueText.Text = CheckBoxParameter.GetStringValue(
                false, GetValueType());
        }


        public override void LoadFromParameter()
        {
            // Comparing with true makes any boolean that does not read as true load as unchecked.
            SetComboBoxToTrueOrFalse(GetParameter().SafeGetBooleanValue() == true);
            SetValueType(GetParameter().ValueType);
        }


        public override void SaveToParameter()
        {
            GetParameter().ValueType = GetValueType();

            GetParameter().Value = IsChecked() ? Strings.TrueLowerCase : Strings.FalseLowerCase;
        }


        public override bool DiffersFrom(ParameterBase parameter)
        {
            if (base.DiffersFrom(parameter))
            {
                return true;
            }

            // parameter level
            var parameter1 = parameter as CheckBoxParameter;
            // Parameters of any other type are judged by the base comparison alone.
            if (parameter1 != null)
            {
                // the parameter must agree with the GUI on what checked means
                if (parameter1.SafeGetBooleanValue() != IsChecked())
                {
                    return true;
                }

                // the value type must agree with the value type chosen in the GUI
                if (parameter1.ValueType != GetValueType())
                {
                    return true;
                }
            }

            // otherwise, this is fine
            return false;
        }


        private CheckBoxParameter GetParameter()
        {
            return GetMphCommand() as CheckBoxParameter;
        }


        private bool IsChecked()
        {
            return BooleanSelector.SelectedIndex == 1;
        }


        private void SetComboBoxToTrueOrFalse(bool bIsCheckedOrTrue)
        {
            BooleanSelector.SelectedIndex = bIsCheckedOrTrue ? 1 : 0;
        }


        private CheckBoxParameterValueType GetValueType()
        {
            // Treats the selector index as the enum's numeric value, so the selector's items must
            // follow the enum's order.
            return (CheckBoxParameterValueType)ValueTypeSelector.SelectedIndex;
        }


        private void SetValueType(CheckBoxParameterValueType valueType)
        {
            ValueTypeSelector.SelectedIndex = (int)valueType;
        }
    }
}
