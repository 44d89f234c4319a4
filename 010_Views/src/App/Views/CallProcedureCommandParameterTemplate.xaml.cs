/*
 * Binds a combo box to a parameter's NumericValuesTreatmentOption. LoadFromParameter copies the
 * stored option into the combo, SaveToParameter writes the selection back, and HasChanged compares
 * the selection with a given parameter.
 */
using Morph.CSContracts;
using Morph.CSContracts.Parameters;

namespace App.Views;

internal sealed partial class CallProcedureCommandParameterTemplate : ParameterEditorControl
{
	public CallProcedureCommandParameterTemplate()
	{
		InitializeComponent();
	}

	public FixedListParameter GetParameter() => ezm() as FixedListParameter;

	public override void LoadFromParameter()
	{
		SetSelectedOption(GetParameter().NumericValuesTreatmentOption);
	}
	public override void SaveToParameter()
	{
		GetParameter().NumericValuesTreatmentOption = GetSelectedOption();
	}

	public override bool HasChanged(ParameterBase pb)
	{
		var Param = pb as MultipleChoiceParameter;
		// Returns false when pb is null or is not a MultipleChoiceParameter.
		return Param != null && GetSelectedOption() != Param.NumericValuesTreatmentOption;
	}

	#region User code

	public NumericValuesTreatmentOption GetSelectedOption() => TreatmentComboBox.SelectedEnumValue<NumericValuesTreatmentOption>();
	public void SetSelectedOption(NumericValuesTreatmentOption nvto) =>
		TreatmentComboBox.Initialize<NumericValuesTreatmentOption>(nvto, NumericValuesTreatmentOption.Bypass);
	#endregion
}
