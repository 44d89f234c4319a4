/*
 * Turns a left-button press followed by enough pointer movement into a single drag notification.
 * OnMouseDown records the press point, and OnMouseMove passes it and the current point to
 * WpfHelpers.IsDragBeyondThreshold with limits of 20 on each axis. Once that check passes,
 * OnMouseMove clears the point and calls every listener added through AddDragListener. OnMouseUp
 * also clears the point, so a plain click raises nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    internal abstract class DragButton : Button
    {
        private Point? _mouseStart;
        private MouseEventHandler _dragStarted;

        protected DragButton() : base()
        {

        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _mouseStart = e.GetPosition(this);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            _mouseStart = null;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _mouseStart.HasValue)
            {
                if (WpfHelpers.IsDragBeyondThreshold(_mouseStart.Value, e.GetPosition(this), 20d, 20d))
                {
                    // Clearing the start point first means one press yields at most one drag
                    // notification.
                    _mouseStart = null;
                    RaiseDragStarted(e);
                }
            }
            base.OnMouseMove(e);
        }

        public void AddDragListener(MouseEventHandler e)
        {
            _dragStarted += e;
        }

        public void RemoveDragListener(MouseEventHandler e)
        {
            _dragStarted -= e;
        }

        protected virtual void RaiseDragStarted(MouseEventArgs e)
        {
            _dragStarted?.Invoke(this, e);
        }
    }
}
