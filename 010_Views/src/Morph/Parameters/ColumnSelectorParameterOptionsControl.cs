using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.Wpf.Common.Utils;

namespace Morph.Parameters;

/// <summary>
/// Control for configuring column selector parameter options.
/// </summary>
internal partial class ColumnSelectorParameterOptionsControl
{
    public ColumnSelectorParameterOptionsControl()
    {
        this.InitializeComponent();

        // A null exclusion offers every ColumnSelectorParameterMode as an option.
        this.rsMode.SetEnumOptionsExcept<ColumnSelectorParameterMode>(null);
        this.ctlSeparator.SetSeparatorTypes(new[] { TextSeparatorType.Comma, TextSeparatorType.Pipe, TextSeparatorType.Space, TextSeparatorType.Tab, TextSeparatorType.Custom });
    }

    public ColumnSelectorParameter CastedParameter => this.GetParameter() as ColumnSelectorParameter;

    /// <summary>
    /// Shows the properties of the current parameter in the view
    /// </summary>
    public override void ShowProperties()
    {
        this.Mode = CastedParameter.Mode;
        this.Separator = CastedParameter.Separator;

        // Visibility is refreshed here as well, since setting Mode in code may not raise the
        // selection event.
        SetAvailabilityOfControls();
    }

    public override bool Validate(Action beforeMessageCallback = null)
    {
        // Only the separator is validated, even when it is hidden because the mode is not
        // MultipleColumnSelector.
        if (!this.ctlSeparator.Validate(null))
        {
            return false;
        }
        return true;
    }

    void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(this.Mode == ColumnSelectorParameterMode.MultipleColumnSelector, ctlSeparator, tbValueSeparator);
    }

    public override bool HasChanges(ParameterBase savedParameter)
    {
        var csp = savedParameter as ColumnSelectorParameter;
        // An unsaved parameter of another type never counts as changed. The separator is compared
        // even when the mode hides it.
        return csp != null && (this.Mode != csp.Mode || !this.Separator.Equals(csp.Separator));
    }

    /// <summary>
    /// Applies the configuration in the dialog to the parameter
    /// </summary>
    public override void Apply()
    {
        CastedParameter.Mode = this.Mode;
        CastedParameter.Separator = this.Separator;
    }

    public ColumnSelectorParameterMode Mode
    {
        // The radio index maps directly to the enum value, so options must keep enum order.
        get => (ColumnSelectorParameterMode)this.rsMode.SelectedIndex;
        set => this.rsMode.SelectedIndex = (int)value;
    }

    public TextSeparator Separator
    {
        get => this.ctlSeparator.TextSeparator;
        set => this.ctlSeparator.TextSeparator = value;
    }

    private void rsMode_SelectedIndexChanged(object sender, StringEventArgs e)
    {
        SetAvailabilityOfControls();
    }
}
