/*
 * Binds a bold check box to a CheckBoxParameter. Assigning Parameter copies the parameter's
 * display name into the check box label and its value into the check state. Each click writes the
 * check state back to the parameter as the text "True" or "False", then raises OnChanged.
 * Read-only mode disables the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

/// <summary>
/// Describes a check box that works with CheckBoxParameter.
/// </summary>
internal sealed class CheckBoxParameterEditor : ParameterEditorBase2
{
    private readonly Morph.Controls.CheckBoxEx toggleParameter;
    public CheckBoxParameterEditor()
    {
        // Toggle_Click is passed for both handler slots of the factory, so either event runs the
        // same write-back and change notification.
        toggleParameter = ControlFactory.CreateCheckBox(null, false, new Thickness(0, 5, 0, 5), null, HorizontalAlignment.Left, VerticalAlignment.Center, Toggle_Click, Toggle_Click);
        toggleParameter.FontWeight = FontWeights.Bold;
        BuildLayout(false, toggleParameter);
    }
    /// <summary>
    /// Returns the parameter as a CheckBoxParameter.
    /// </summary>
    /// <returns></returns>
    private CheckBoxParameter GetToggleParameter()
    {
        return Parameter as CheckBoxParameter;
    }
    private void Toggle_Click(object sender, EventArgs e)
    {
        // The value is written back only when the parameter is a CheckBoxParameter; other
        // parameter types still get the change notification.
        if (GetToggleParameter() != null) { Parameter.Value = Value; }

        OnChanged(e);
    }
    public override ParameterBase Parameter
    {
        get => base.Parameter;
        set
        {
            base.Parameter = value;
            if (GetToggleParameter() != null)
            {
                toggleParameter.Content = GetToggleParameter().DisplayName;
                // This goes through the Value setter, so whenever SafeGetBooleanValue returns null
                // for the stored value, the box ends up unchecked.
                Value = GetToggleParameter().Value;
            }
        }
    }
    public override string Value
    {
        get
        {
            if (!toggleParameter.IsChecked.Value)
            {
                return "False";
            }
            return "True";
        }
        set => toggleParameter.IsChecked = CheckBoxParameter.SafeGetBooleanValue(value) ?? false;
    }
    public override bool IsReadOnly
    {
        get => base.IsReadOnly;
        set
        {
            base.IsReadOnly = value;
            toggleParameter.IsEnabled = !value;
            // The foreground is reset to the labelText resource whether the box becomes read-only
            // or editable.
            toggleParameter.Foreground = (Brush)FindResource("labelText");
        }
    }

    public override void OnBrushChanged(Brush newBrush)
    {
        toggleParameter.SetCustomBackground(newBrush);
    }
    public void ChangeContent(string newContent)
    {
        toggleParameter.Content = newContent;
    }
}
