/*
 * Binds the NumericValuesTreatmentOption of the edited parameter to a combobox. LoadFromParameter
 * fills the combobox from the parameter, and SaveToParameter writes the selection back.
 * ParameterHasBeenChanged compares the selection against a separate parameter passed in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;

namespace Editors
{
    /// <summary>
    /// Interaction logic for NumericValuesTreatmentMultipleChoiceParameter.xaml
    /// </summary>
    internal sealed partial class NumericValuesTreatmentEditor
    {
        public NumericValuesTreatmentEditor()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The as-cast yields null for any other parameter type, and LoadFromParameter and
        /// SaveToParameter would then throw NullReferenceException.
        /// </summary>
        public Morph.CSContracts.Parameters.FixedListParameter GetParameter() { return this.Parameter() as Morph.CSContracts.Parameters.FixedListParameter; }
        public override void LoadFromParameter()
        {
            SetSelectedOption(GetParameter().NumericValuesTreatmentOption);
        }
        public override void SaveToParameter()
        {
            GetParameter().NumericValuesTreatmentOption = GetSelectedOption();
        }
        public override Boolean ParameterHasBeenChanged(ParameterBase parameterAsStandardSystemType)
        {
            var parameter = parameterAsStandardSystemType as MultipleChoiceParameter;
            // A parameter that is not a MultipleChoiceParameter, including null, always counts as
            // unchanged.
            if (parameter == null) return false;
            return GetSelectedOption() != parameter.NumericValuesTreatmentOption;
        }
        public NumericValuesTreatmentOption GetSelectedOption()
        {
            return NumericValuesComboBox.SelectedEnumValue<NumericValuesTreatmentOption>();
        }
        public void SetSelectedOption(NumericValuesTreatmentOption value)
        {
            NumericValuesComboBox.Initialize(value, new[] { NumericValuesTreatmentOption.AllNumberFormatsPermittedAsIs });
        }
    }
}
