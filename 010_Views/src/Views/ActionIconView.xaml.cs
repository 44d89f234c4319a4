/*
 * Displays an action's icon with an overlay image and a visual state, and shares one progress
 * popup across every instance. Assigning the Action property, directly or by binding, runs
 * SetAction through the change callback, which resets the state to None and reloads both images.
 * SetIconState then sets the progress indicator, background brush and image opacity for each
 * state, while highlighting swaps only the overlay. The static popup is created on the first mouse
 * enter, pointed at the hovered action, and hidden on mouse leave or on any press.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Actions;

namespace Views;

internal sealed partial class ActionIconView : UserControl
{
    /// <summary>
    /// Holds the last state given to SetIconState; it is not derived from the action.
    /// </summary>
    private ActionStatus iconState;

    private bool isHighlighted;

    /// <summary>
    /// Static, so all instances share it; it stays null until some icon is first hovered.
    /// </summary>
    private static ActionProgressControl popup;

    /// <summary>
    /// Changes route to SetAction, which assigns Action again; WPF skips the callback for an
    /// unchanged value, so that re-entry stops after one pass.
    /// </summary>
    public static readonly DependencyProperty ActionProperty = DependencyProperty.Register(
        ResourceStrings.ResolveString(548612930),
        typeof(ActionBase), typeof(ActionIconView),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnActionChanged));

    public ActionIconView()
    {
        this.InitializeComponent();
    }

    public void SetAction(ActionBase action)
    {
        this.Action = action;
        this.SetIconState(ActionStatus.None);
        this.ActionImage.Source = ActionRegistry.GetActionImage(action);
        this.OverlayImage.Source = WindowHelper.GetOverlayImage(action);
    }

    public ActionStatus GetIconState()
    {
        return this.iconState;
    }

    public void SetIconState(ActionStatus state)
    {
        this.iconState = state;
        // Enabled and None leave the background brush as the last Highlighted or Running state set
        // it; any other value changes nothing.
        switch (this.GetIconState())
        {
            case ActionStatus.Highlighted:
                this.ProgressIndicator.Visibility = Visibility.Collapsed;
                this.BackgroundCanvas.Background = (Brush)this.FindResource(ResourceStrings.ResolveString(548419293));
                this.ActionImage.Opacity = 1.0;
                // In Highlighted the icon image is reloaded only for an enabled action; otherwise
                // the current source stays.
                if (ActionRegistry.IsActionEnabled(this.Action))
                {
                    this.ActionImage.Source = ActionRegistry.GetActionImage(this.Action);
                }

                break;
            case ActionStatus.Enabled:
                this.ProgressIndicator.Visibility = Visibility.Visible;
                this.ActionImage.Opacity = 1.0;
                break;
            case ActionStatus.None:
                this.ProgressIndicator.Visibility = Visibility.Collapsed;
                this.ActionImage.Opacity = 0.3;
                break;
            case ActionStatus.Running:
                this.ProgressIndicator.Visibility = Visibility.Collapsed;
                this.BackgroundCanvas.Background = (Brush)this.FindResource(ResourceStrings.ResolveString(548419266));
                this.ActionImage.Opacity = 1.0;
                break;
        }
    }

    public bool IsHighlighted()
    {
        return this.isHighlighted;
    }

    public void SetHighlighted(bool highlighted)
    {
        this.isHighlighted = highlighted;
        // While highlighted, the overlay is a fixed resource image; clearing the highlight
        // restores the action's own overlay.
        this.OverlayImage.Source = this.isHighlighted
            ? ResourceLoader.GetImage(ResourceStrings.ResolveString(548595485))
            : WindowHelper.GetOverlayImage(this.Action);
    }

    private static void OnActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ActionIconView)d)
            .SetAction((ActionBase)e.NewValue);
    }

    public ActionBase Action
    {
        get
        {
            return (ActionBase)this.GetValue(ActionProperty);
        }
        set
        {
            this.SetValue(ActionProperty, value);
        }
    }

    public static ActionProgressControl GetPopup()
    {
        return popup;
    }

    private static void SetPopup(ActionProgressControl value)
    {
        popup = value;
    }

    /// <summary>
    /// Any press hides the shared popup so it does not cover what was clicked.
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
        GetPopup()?.Hide();
        base.OnPreviewMouseDown(e);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        if (GetPopup() == null)
        {
            // Mouse placement positions the popup relative to the pointer.
            var value = new ActionProgressControl
            {
                Placement = PlacementMode.Mouse
            };
            SetPopup(value);
        }

        GetPopup().SetActionFromAnyThread(this.Action);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        GetPopup()?.Hide();
        base.OnMouseLeave(e);
    }
}
