using Morph.CSContracts;
using Morph.CSContracts.Parameters;

namespace Morph.Parameters;

/// <summary>
/// The options tab of a fixed list parameter: how numeric values of the list are treated. The values editor
/// (Morph.Parameters.FixedListValuesEditor) reads the unsaved choice when it checks the list.
/// </summary>
internal sealed partial class FixedListParameterEditor
{
    public FixedListParameterEditor()
    {
        InitializeComponent();
    }

    public new FixedListParameter GetParameter()
    {
        return base.GetParameter() as FixedListParameter;
    }

    public override void ShowProperties()
    {
        SetSelectedValue(GetParameter().NumericValuesTreatmentOption);
    }

    public override void Apply()
    {
        GetParameter().NumericValuesTreatmentOption = GetSelectedValue();
    }

    public override bool HasChanges(ParameterBase parameter)
    {
        FixedListParameter fixedList = parameter as FixedListParameter;
        return fixedList != null && GetSelectedValue() != fixedList.NumericValuesTreatmentOption;
    }

    public NumericValuesTreatmentOption GetSelectedValue()
    {
        return ValueSelector.SelectedEnumValue<NumericValuesTreatmentOption>();
    }

    public void SetSelectedValue(NumericValuesTreatmentOption value)
    {
        ValueSelector.Initialize(value);
    }
}
