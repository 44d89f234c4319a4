using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;

namespace Morph.Parameters;

/// <summary>
/// The options tab of a multiple choice parameter: whether a selection is required, the separator that joins the
/// selected values into the parameter's value, and how numeric values are treated. The values editor
/// (Morph.Parameters.MultipleChoiceParameterEditor) reads these while the options are still unsaved.
/// </summary>
internal partial class MultipleChoiceParameterOptionsControl
{
    public MultipleChoiceParameterOptionsControl()
    {
        this.InitializeComponent();

        this.ctlSeparator.SetSeparatorTypes(new[] { TextSeparatorType.Comma, TextSeparatorType.Pipe, TextSeparatorType.Space, TextSeparatorType.Tab, TextSeparatorType.Custom });
    }

    public MultipleChoiceParameter CastedParameter => this.GetParameter() as MultipleChoiceParameter;

    public override void ShowProperties()
    {
        this.IsRequired = CastedParameter.IsRequired;
        this.Separator = CastedParameter.Separator.Clone();
        this.NumericValuesTreatmentOption = CastedParameter.NumericValuesTreatmentOption;
    }

    public override bool Validate(Action beforeMessageCallback = null)
    {
        return this.ctlSeparator.Validate(beforeMessageCallback);
    }

    public override bool HasChanges(ParameterBase savedParameter)
    {
        var mcp = savedParameter as MultipleChoiceParameter;
        return mcp != null && (this.IsRequired != mcp.IsRequired || !this.Separator.Equals(mcp.Separator) || this.NumericValuesTreatmentOption != mcp.NumericValuesTreatmentOption);
    }

    public override void Apply()
    {
        CastedParameter.IsRequired = this.IsRequired;
        CastedParameter.Separator = this.Separator;
        CastedParameter.NumericValuesTreatmentOption = this.NumericValuesTreatmentOption;
    }

    public bool IsRequired
    {
        get => this.chkIsRequired.IsChecked == true;
        set => this.chkIsRequired.IsChecked = value;
    }

    public TextSeparator Separator
    {
        get => this.ctlSeparator.TextSeparator;
        set => this.ctlSeparator.TextSeparator = value;
    }

    public NumericValuesTreatmentOption NumericValuesTreatmentOption
    {
        get => this.cboNumericValuesTreatment.SelectedEnumValue<NumericValuesTreatmentOption>();
        set => this.cboNumericValuesTreatment.Initialize(value);
    }
}
