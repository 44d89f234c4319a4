/*
 * Binds a command value of enum type T to the EnumComboBox controls in its group. Setting a value
 * initializes each combo box with it before the base records it, and a selection change reports
 * the selected enum value through OnChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

internal sealed class EnumComboBoxHandler<T> : ControlGroup where T : Enum
{
    public EnumComboBoxHandler()
    {
    }

    /// <summary>
    /// The binding of a command name to one enum combo box (the command managers register it so).
    /// </summary>
    public EnumComboBoxHandler(string name, UIElement control)
        : base(name, new System.Collections.Generic.List<UIElement> { control })
    {
    }

    public override void SetControlValue(object value)
    {
        // Values of any other type throw, so callers must pass a T.
        if (value is not T enumValue)
        {
            throw new Exception(ResourceStrings.ResolveString(548543058));
        }

        if (!CollectionUtil.IsListNullOrEmpty(GetControls()))
        {
            foreach (UIElement control in GetControls())
            {
                // Controls that are not EnumComboBox are skipped here but are still handled by the
                // base call below.
                if (control is EnumComboBox comboBox)
                {
                    comboBox.Initialize<T>(enumValue, null);
                }
            }
        }

        base.SetControlValue(value);
    }

    protected override void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The sender is cast directly, so a sender that is not an EnumComboBox throws
        // InvalidCastException.
        EnumComboBox comboBox = (EnumComboBox)sender;
        OnChanged(new ObjectEventArgs(comboBox.SelectedEnumValue<T>()));
    }
}
