/*
 * A toggle button that turns a left-button press followed by movement into a drag. OnMouseDown
 * records where the press began, and OnMouseUp forgets that point. OnMouseMove checks the button
 * and raises the drag once the pointer passes the drag threshold.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

internal partial class DragToggleButton
    : ToggleButton
{
    private Point? _dragStartPoint;
    private MouseEventHandler? _dragStarted;

    public DragToggleButton() { }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            _dragStartPoint = e.GetPosition(this);
        }
        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        _dragStartPoint = null;
        base.OnMouseUp(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed && _dragStartPoint.HasValue)
        {
            if (WpfHelpers.IsDragBeyondThreshold(e.GetPosition(this), _dragStartPoint.Value, null, null))
            {
                // Clearing the start point makes the drag fire only once per press; later moves
                // are skipped until the button is pressed again.
                _dragStartPoint = null;
                IsChecked = true;
                OnDragStarted(e);
            }
        }
        // Every move is marked handled, whether or not a drag started, and base.OnMouseMove is
        // never called.
        e.Handled = true;
    }
}
