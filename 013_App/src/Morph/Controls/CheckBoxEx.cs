/*
 * CheckBox with the MorphCheckBox template that raises BigMouseMove once per left press after the
 * held pointer moves far enough. It uses the tunneling preview mouse events, which run before the
 * bubbling ones.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Util;

namespace Morph.Controls
{
  internal class CheckBoxEx : CheckBox
  {
    public const int BigMouseMoveDelta = 20;

    private Point? _ptStartMove;

    public CheckBoxEx()
    {
      // FindResource throws if the MorphCheckBox key cannot be found from this element's
      // resources.
      Template = (ControlTemplate)FindResource("MorphCheckBox");
      HorizontalAlignment = HorizontalAlignment.Left;
      VerticalAlignment = VerticalAlignment.Center;
    }

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      base.OnPreviewMouseDown(e);

      if (e.LeftButton == MouseButtonState.Pressed)
      {
        _ptStartMove = e.GetPosition(this);
      }
    }

    protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
    {
      _ptStartMove = null;
    }

    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
      base.OnPreviewMouseMove(e);

      if (e.LeftButton == MouseButtonState.Pressed &&
          _ptStartMove.HasValue &&
          ControlsUtil.IsBigMouseMove(_ptStartMove.Value, e.GetPosition(this), BigMouseMoveDelta, BigMouseMoveDelta))
      {
        // Reset so that a single press raises the event at most once.
        _ptStartMove = null;
        OnBigMouseMove(e);
      }
    }

    public event MouseEventHandler BigMouseMove;
    protected virtual void OnBigMouseMove(MouseEventArgs e)
    {
      BigMouseMove?.Invoke(this, e);
    }

  }
}
