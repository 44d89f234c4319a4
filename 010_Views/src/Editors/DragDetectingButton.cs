/*
 * A button that turns a left-button press and move into a drag. The press stores the start point.
 * A move with the left button still held that IsBigMouseMove judges big enough (20 by 20) clears
 * the point and raises the drag-started handlers. Releasing any button clears the point.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Editors
{
    internal abstract class DragDetectingButton : Button
    {
        private Point? _DragStartPosition;
        private MouseEventHandler _DragStarted;

        protected DragDetectingButton()
        {
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Only a left press records a start point; other buttons leave any earlier point in
            // place.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _DragStartPosition = e.GetPosition(this);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            _DragStartPosition = null;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _DragStartPosition.HasValue)
            {
                if (Morph.Util.ControlsUtil.IsBigMouseMove(_DragStartPosition.Value, e.GetPosition(this), 20, 20))
                {
                    // Clearing the point before raising the event means each press can start at
                    // most one drag.
                    _DragStartPosition = null;
                    OnDragStarted(e);
                }
            }
        }

        public void AddDragStartedHandler(MouseEventHandler handler)
        {
            _DragStarted += handler;
        }

        public void RemoveDragStartedHandler(MouseEventHandler handler)
        {
            _DragStarted -= handler;
        }

        protected virtual void OnDragStarted(MouseEventArgs e)
        {
            _DragStarted?.Invoke(this, e);
        }
    }
}
