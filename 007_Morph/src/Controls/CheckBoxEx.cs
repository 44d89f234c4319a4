using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Util;

namespace Morph.Controls;

/// <summary>
/// A user-control for boolean checked values. It mimics the style of a WinForms CheckBox only with neater zoom-in type of animation with colors when (un)checking and (un)focusing.
/// </summary>
internal class CheckBoxEx : CheckBox
{
    /// <summary>
    /// The default mouse move delta, for which to raise the <see cref="BigMouseMove"/> event.
    /// </summary>
    public const int BigMouseMoveDelta = 20;

    private Point? _ptStartMove;

    #region Ctors

    /// <summary>
    /// Initializes a new instance of the <see cref="CheckBoxEx"/> class.
    /// </summary>
    public CheckBoxEx()
    {
        // The style must be reachable as a resource when the control is constructed; otherwise the
        // constructor throws.
        Style = (Style)FindResource("MorphCheckBoxStyle");
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Center;
    }

    #endregion

    /// <summary>
    /// Sets custom background to use when the control is in its default state. This is handy when using this control inside a panel that has custom background.
    /// </summary>
    /// <param name="background">The background to use when hovering over the control.</param>
    public void SetCustomBackground(Brush background)
    {
        // The template is forced to apply first, so the border part exists even before the control
        // has been laid out.
        ApplyTemplate();
        if (GetTemplateChild("PART_Border") is Border border)
        {
            border.Background = background;
        }
    }

    #region Overrides of the mouse event stream

    /// <inheritdoc />
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
        // Preview events are used so the start point is recorded even when the checkbox marks the
        // normal mouse events as handled.
        base.OnPreviewMouseDown(e);
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            _ptStartMove = e.GetPosition(this);
        }
    }

    /// <inheritdoc />
    protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
    {
        // The base handler is not called here.
        _ptStartMove = null;
    }

    /// <inheritdoc />
    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
        base.OnPreviewMouseMove(e);
        if (e.LeftButton == MouseButtonState.Pressed && _ptStartMove != null && ControlsUtil.IsBigMouseMove(_ptStartMove.Value, e.GetPosition(this), BigMouseMoveDelta, BigMouseMoveDelta))
        {
            _ptStartMove = null;
            OnBigMouseMove(e);
        }
    }

    /// <summary>
    /// Fires on big mouse move.
    /// </summary>
    public event MouseEventHandler? BigMouseMove;

    /// <summary>
    /// Raises the <see cref="BigMouseMove"/> event.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnBigMouseMove(MouseEventArgs e)
    {
        BigMouseMove?.Invoke(this, e);
    }

    #endregion
}
