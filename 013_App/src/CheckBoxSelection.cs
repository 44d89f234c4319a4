/*
 * A popup toggle button that, each time it is checked, copies its selected index into the
 * associated radio button group.
 */
using System;
using System.Windows;
using App.Controls;

internal sealed partial class CheckBoxSelection : PopupToggleButton
{
    private RadioButtonGroup radioButtonGroup;
    private EventHandler selectionChanged;

    public CheckBoxSelection()
    {
    }

    protected override void OnChecked(RoutedEventArgs e)
    {
        base.OnChecked(e);
        radioButtonGroup.SelectedIndex = GetSelectedIndex();
    }
}
