/*
 * A transparent popup placed relative to a given element that closes when the mouse leaves that
 * element. Its content is wrapped in a styled border, and opening the popup is left to the caller.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

internal sealed class HoverPopup : Popup
{
    #region private fields
    private readonly FrameworkElement _parent;
    private readonly Border _childContent;
    #endregion
    #region ctor
    public HoverPopup(FrameworkElement attachTo, UIElement childContent)
    {
        AllowsTransparency = true;
        Placement = PlacementMode.Relative;
        PlacementTarget = attachTo;
        _parent = attachTo;
        _parent.MouseLeave += MouseLeaveEvent;
        _childContent = ControlFactory.CreateBorder(childContent, "InformationBalloonBorderStyle", "StatisticsBalloonBorderStyle");
        // When the popup draws no drop shadow of its own, the border gets a shadow effect and a
        // 2-pixel right and bottom margin, which leaves room for that shadow inside the popup.
        if (!HasDropShadow)
        {
            _childContent.Effect = ControlFactory.CreateDropShadowEffect(2, 1d);
            _childContent.Margin = new Thickness(0, 0, 2, 2);
        }
        Child = _childContent;
    }
    #endregion
    #region event handling
    private void MouseLeaveEvent(object sender, System.Windows.Input.MouseEventArgs e)
    {
        IsOpen = false;
    }
    #endregion
}
