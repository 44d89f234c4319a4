using System.Windows.Controls;

namespace Morph.Parameters;

/// <summary>
/// Control for configuring column selector parameters.
/// </summary>
internal partial class ColumnSelectorParameterControl
{
    public ColumnSelectorParameterControl()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// This is null for any other parameter type, so ShowProperties and Apply would throw.
    /// </summary>
    Morph.CSContracts.Parameters.ColumnSelectorParameter CastedParameter => this.GetParameter() as Morph.CSContracts.Parameters.ColumnSelectorParameter;

    /// <summary>
    /// Every keystroke raises Changed, not only the final edit.
    /// </summary>
    private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
    {
        OnChanged(e);
    }

    /// <summary>
    /// Shows the properties of the current parameter in the view
    /// </summary>
    public override void ShowProperties()
    {
        this.Value = CastedParameter.Value;
    }

    /// <summary>
    /// Applies the configuration in the dialog to the parameter
    /// </summary>
    public override void Apply()
    {
        CastedParameter.Value = this.Value;
    }

    /// <summary>
    /// The parameter value. 
    /// </summary>
    public override string Value
    {
        // The text box holds the value as typed; nothing here validates it.
        get => txtValue.Text;
        set => txtValue.Text = value;
    }
}
