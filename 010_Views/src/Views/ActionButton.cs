using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#nullable enable
namespace Views;

/// <summary>
/// Represents a button that shows an action.
/// </summary>
internal sealed partial class ActionButton : UserControl, System.Windows.Markup.IComponentConnector
{
    private ActionInfo? action = null;

    /// <summary>
    /// Initializes a new instance of the <see cref="ActionButton"/> class.
    /// </summary>
    public ActionButton()
    {
        InitializeComponent();
    }

    /// <inheritdoc />
    /// <summary>
    /// Raises the <see cref="E:MouseEnter" /> routed event.
    /// </summary>
    /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
    protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
    {
        // The flyout opens on hover only when the hover mode is its default value.
        if (Morph.Global.Configuration.WorkflowEditorConfiguration.GetHoverTooltipMode() == default)
        {
            // Assumes SetCommandType has run; with no action this dereference throws.
            ExpandSideBarFlyout.Show(action!, this, null, ArrowPlacement.Left);
        }

        base.OnMouseEnter(e);
    }

    /// <summary>
    /// Handles the click on the help button.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
    private void Helper_Clicked(object sender, RoutedEventArgs e)
    {
        // Help opens only for actions with a category; the click is marked handled either way so
        // it does not reach the button beneath.
        if (!string.IsNullOrEmpty(action!.GetCategory()))
        {
            ExpandSideBarFlyout.Hide();
            Morph.Global.OpenActionHelp(action.GetCategory());
        }

        e.Handled = true;
    }

    /// <summary>
    /// Handles the <see cref="E:Button_PreviewMouseMove" /> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
    private void Button_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        // Each move restarts the delayed flyout, anchored to the help button.
        ExpandSideBarFlyout.ShowDelayedAsync(action!, this, ActionHelpButton, ArrowPlacement.Left);
    }

    /// <summary>
    /// Sets the command type.
    /// </summary>
    /// <param name="commandType">The command type.</param>
    public void SetCommandType(Type commandType)
    {
        // The image and text come from the registered action for this command type.
        action = ActionRegistry.GetActionByType(commandType);
        ButtonImage.Source = action.Image;
        ButtonText.Text = action.DisplayName;
    }
}
