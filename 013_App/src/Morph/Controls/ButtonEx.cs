/*
 * Abstract button base that raises BigMouseMove once per left press after the pointer, with the
 * button still held, moves far enough from where it was pressed. ControlsUtil.IsBigMouseMove
 * judges the distance, with BigMouseMoveDelta given for both limits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Util;

namespace Morph.Controls
{
  internal abstract class ButtonEx : Button
  {
    public const double DisabledButtonOpacity = 0.3;

    public const int BigMouseMoveDelta = 20;

    private Point? _ptStartMove;

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        _ptStartMove = e.GetPosition(this);
      }

      base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      _ptStartMove = null;

      base.OnMouseUp(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed &&
          _ptStartMove.HasValue &&
          ControlsUtil.IsBigMouseMove(_ptStartMove.Value, e.GetPosition(this), BigMouseMoveDelta, BigMouseMoveDelta))
      {
        // Clearing the start point makes the event fire only once until the next press.
        _ptStartMove = null;
        OnBigMouseMove(e);
      }

      base.OnMouseMove(e);
    }

    public event MouseEventHandler BigMouseMove;
    protected virtual void OnBigMouseMove(MouseEventArgs e)
    {
      BigMouseMove?.Invoke(this, e);
    }

  }
}
