/*
 * A button that raises a drag-started event when the left button is pressed on it and the pointer
 * then moves past a tolerance from the press point. dragStart links the mouse down, move and up
 * overrides, and each override calls the base, so normal button behaviour still runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Controls;

internal class DragButton : Button
{
    private Point? dragStart;

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            dragStart = e.GetPosition(this);
        }

        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        dragStart = null;

        base.OnMouseUp(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            // A tolerance of 20 in both directions goes to the helper, so smaller movement raises
            // nothing.
            var tolerance = 20;
            if (dragStart != null &&
                WpfHelpers.IsDragBeyondThreshold(dragStart.Value, e.GetPosition(this), tolerance, tolerance))
            {
                // Cleared before raising, so one press raises at most one drag.
                dragStart = null;
                OnDragStarted(e);
            }
        }
        base.OnMouseMove(e);
    }

    private event MouseEventHandler dragStarted;

    public void AddDragStartedHandler(MouseEventHandler handler)
    {
        dragStarted += handler;
    }

    public void RemoveDragStartedHandler(MouseEventHandler handler)
    {
        dragStarted -= handler;
    }

    protected virtual void OnDragStarted(MouseEventArgs e)
    {
        dragStarted?.Invoke(this, e);
    }
}
