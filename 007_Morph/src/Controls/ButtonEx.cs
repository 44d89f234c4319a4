using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Util;

namespace Morph.Controls;

/// <summary>
/// A button that raises an event on a big mouse move while the left button is pressed.
/// </summary>
internal class ButtonEx : Button
{
    /// <summary>
    /// How much opacity to use if the button is disabled.
    /// </summary>
    public const double DisabledButtonOpacity = 0.3;

    /// <summary>
    /// The default mouse move delta, for which to raise the <see cref="BigMouseMove"/> event.
    /// </summary>
    public const int BigMouseMoveDelta = 20;

    private Point? _ptStartMove;

    #region Overrides of the mouse event stream

    /// <inheritdoc />
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            _ptStartMove = e.GetPosition(this);
        }

        // The start point is recorded before the base handler, in case the base captures the mouse
        // or marks the event handled.
        base.OnMouseDown(e);
    }

    /// <inheritdoc />
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        // Clearing on mouse up means a move after release never counts as a drag.
        _ptStartMove = null;
        base.OnMouseUp(e);
    }

    /// <inheritdoc />
    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed && _ptStartMove != null && ControlsUtil.IsBigMouseMove(_ptStartMove.Value, e.GetPosition(this), BigMouseMoveDelta, BigMouseMoveDelta))
        {
            // The start point is cleared before raising, so one press raises the event at most
            // once.
            _ptStartMove = null;
            OnBigMouseMove(e);
        }

        // The base handler keeps the pressed state in step with the pointer, so a release outside
        // the button does not click.
        base.OnMouseMove(e);
    }

    /// <summary>
    /// Fires on big mouse move.
    /// </summary>
    public event MouseEventHandler? BigMouseMove;

    /// <summary>
    /// Adds a handler of the press-and-drag (<see cref="BigMouseMove"/>), the mouse event of this button that its
    /// owners listen to (ImageButtonPair).
    /// </summary>
    public void AddMouseDownHandler(MouseEventHandler handler) => BigMouseMove += handler;

    /// <summary>
    /// The same press-and-drag handler under the name the drag buttons give it (013 OrientationButtons).
    /// </summary>
    public void AddDragStartedHandler(MouseEventHandler handler) => BigMouseMove += handler;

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
