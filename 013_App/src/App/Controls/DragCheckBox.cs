using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Wpf.Common.Utils;

namespace App.Controls
{
  /// <summary>
  ///   A check box that reports when the user starts dragging it.
  /// </summary>
  internal sealed class DragCheckBox : CheckBox
  {

    private Point? mDragStart = null;
    private MouseEventHandler? mDragDetected;

    public DragCheckBox()
    {
      Style = (Style)FindResource("CenterCheckBoxStyle");
      HorizontalAlignment = HorizontalAlignment.Left;
      VerticalAlignment = VerticalAlignment.Center;
    }

    public void SetBorderBackground(System.Windows.Media.Brush b)
    {
      // Force the template to be applied
      ApplyTemplate();

      // Now find the border by its x:Name
      if (this.GetTemplateChild("checkboxBorder") is Border border)
      {
        border.Background = b;
      }
    }

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      base.OnPreviewMouseDown(e);
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        // The drag origin is recorded only for the left button; it is in this control's
        // coordinates.
        mDragStart = e.GetPosition(this);
      }
    }

    protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
    {
      // Clearing the origin on release means a later move with the button up never starts a drag.
      // The base handler is not called here.
      mDragStart = null;
    }

    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
      base.OnPreviewMouseMove(e);
      if (e.LeftButton == MouseButtonState.Pressed && mDragStart.HasValue)
      {
        // Use a small threshold to start drag
        if (WpfHelpers.IsDragBeyondThreshold(mDragStart.Value, e.GetPosition(this), 20, 20))
        {
          // Start drag
          mDragStart = null;
          OnDragStarted(e);
        }
      }
    }

    public void AddDragStarted(MouseEventHandler handler)
    {
      mDragDetected += handler;
    }

    public void RemoveDragStarted(MouseEventHandler handler)
    {
      mDragDetected -= handler;
    }

    private void OnDragStarted(MouseEventArgs e)
    {
      mDragDetected?.Invoke(this, e);
    }

  }
}
