using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.Parameters;

/// <summary>
/// Interaction logic for CheckBoxParameterControl.xaml
/// </summary>
partial class CheckBoxParameterControl : ParameterEditor2
{
    /// <summary>
    /// Create new instance.
    /// </summary>
    public CheckBoxParameterControl()
    {
        InitializeComponent();
    }

    private void cboValueType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Both descriptions show the same text. The read-only box shows the string stored for
        // "unchecked" under the selected value type.
        tbCheckedDescription.Text = EnumUtil.GetEnumDescription(ValueType).ToLower().InParentheses();
        tbUncheckedDescription.Text = tbCheckedDescription.Text;
        txtUnckeckedValueType.Text = CheckBoxParameter.GetStringValue(false, ValueType);
    }

    /// <summary>
    /// Displays the properties of the underlying parameter within this control.
    /// </summary>
    public override void ShowProperties()
    {
        // A null boolean value is shown as Unchecked.
        BoolValue = CastedParameter!.SafeGetBooleanValue() == true;
        ValueType = CastedParameter.ValueType;
    }

    /// <summary>
    /// Applies edited values of this control to the underlying parameter.
    /// </summary>
    public override void Apply()
    {
        CastedParameter!.ValueType = ValueType;
        CastedParameter!.Value = BoolValue ? Constants.CheckBoxParameter_True_OnText : Constants.CheckBoxParameter_False_OnText;
    }

    /// <summary>
    /// Determines whether current instance of <see cref="ParameterBase"/> has changes, with regard to specified parameter, which is snapshot of its original content.
    /// </summary>
    /// <param name="savedParameter">The saved parameter.</param>
    /// <returns>
    /// <c>true</c> if the edited parameter has changes; otherwise, <c>false</c>.
    /// </returns>
    public override bool HasChanges(ParameterBase savedParameter)
    {
        if (base.HasChanges(savedParameter))
        {
            return true;
        }

        var p = savedParameter as CheckBoxParameter;

        // A snapshot of another type is judged only by the base comparison.
        if (p != null)
        {
            // If the saved value is null, the nullable comparison never matches, so a change is
            // reported.
            if (p.SafeGetBooleanValue() != BoolValue)
            {
                return true;
            }

            if (p.ValueType != ValueType)
            {
                return true;
            }
        }

        return false;
    }

    private CheckBoxParameter? CastedParameter => GetParameter() as CheckBoxParameter;

    private bool BoolValue
    {
        get
        {
            // Index 1 is the "Checked" item and 0 is "Unchecked", following the XAML item order.
            // Reordering the items breaks BoolValue and Value.
            return cboValue.SelectedIndex == 1;
        }

        set
        {
            cboValue.SelectedIndex = value ? 1 : 0;
        }
    }

    /// <summary>
    /// Gets or sets value displayed in textbox.
    /// </summary>
    /// <value>
    /// The string value.
    /// </value>
    public override string? Value
    {
        get
        {
            return cboValue.SelectedIndex == 1 ? Constants.CheckBoxParameter_True_OnText : Constants.CheckBoxParameter_False_OnText;
        }

        set
        {
            // Any string other than TrueValue, including null, shows as Unchecked.
            cboValue.SelectedIndex = value == Constants.CheckBoxParameter_True_OnText ? 1 : 0;
        }
    }

    private CheckBoxParameterValueType ValueType
    {
        // Casts the index straight to the enum. This needs the items in Enum.GetValues order and
        // enum values 0..n-1. With no selection, -1 is cast.
        get { return (CheckBoxParameterValueType)cboValueType.SelectedIndex; }
        set { cboValueType.SelectedIndex = (int)value; }
    }
}
