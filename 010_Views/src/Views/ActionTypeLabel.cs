using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Views;

/// <summary>
/// The action a data connector is picked for, shown as the action lists show it: its image and its
/// display name, both from the action registry.
/// </summary>
internal sealed class ActionTypeLabel : UserControl {
    private readonly Image _image = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center };
    private readonly TextBlock _text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };

    public ActionTypeLabel() {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(_image);
        panel.Children.Add(_text);
        Content = panel;
    }

    /// <summary>
    /// Shows the given action class. A class the registry does not hold shows its display name
    /// alone.
    /// </summary>
    public void SetActionType(Type actionType) {
        ActionInfo info = ActionRegistry.GetActionByType(actionType);
        _image.Source = info?.Image;
        _text.Text = info?.DisplayName ?? ContractsUtil.GetDisplayName(actionType);
    }
}
