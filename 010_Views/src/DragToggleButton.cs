/*
 * A toggle button that also reports drags. A left press records the pointer position, and once the
 * pointer moves far enough with the button still held, the control checks itself and calls the
 * handlers added through AddDragHandler. Releasing the button clears the recorded point, so a drag
 * can only start during a press.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

internal class DragToggleButton : ToggleButton {
    /// <summary>
    /// Press point relative to this button, not to the screen; null when no left press is pending
    /// or when a drag has already started for that press.
    /// </summary>
    private Point? mouseDownScreenPoint;
    private MouseEventHandler mouseDragged;

    public DragToggleButton()
        : base() {
    }

    public void ApplyBackground(Brush value) {
        // The template is applied first so the named border exists when it is looked up; if the
        // template has no such Border, the call changes nothing.
        this.ApplyTemplate();
        Border border = this.GetTemplateChild(ResourceStrings.ResolveString(548572697)) as Border;
        if (border != null) {
            border.Background = value;
        }
    }

    protected override void OnMouseDown(MouseButtonEventArgs e) {
        if (e.LeftButton == MouseButtonState.Pressed) {
            this.mouseDownScreenPoint = e.GetPosition(this);
        }
        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e) {
        this.mouseDownScreenPoint = null;
        base.OnMouseUp(e);
    }

    protected override void OnMouseMove(MouseEventArgs e) {
        if (e.LeftButton == MouseButtonState.Pressed && this.mouseDownScreenPoint != null) {
            Point mousePosition = e.GetPosition(this);
            if (WpfHelpers.IsDragBeyondThreshold(mousePosition, this.mouseDownScreenPoint.Value)) {
                // Clearing the point makes the drag fire only once per press, even as further move
                // events arrive.
                this.mouseDownScreenPoint = null;
                this.IsChecked = true;
                this.OnDragStarted(e);
            }
        }
        // Every move event is marked handled and the base handler is not called, whether or not a
        // drag started.
        e.Handled = true;
    }

    public void AddDragHandler(MouseEventHandler value) {
        MouseEventHandler oldHandler;
        MouseEventHandler currentHandler = this.mouseDragged;
        do {
            oldHandler = currentHandler;
            MouseEventHandler newHandler = (MouseEventHandler)Delegate.Combine(oldHandler, value);
            currentHandler = Interlocked.CompareExchange(ref this.mouseDragged, newHandler, oldHandler);
        } while (currentHandler != oldHandler);
    }

    public void RemoveDragHandler(MouseEventHandler value) {
        MouseEventHandler oldHandler;
        MouseEventHandler currentHandler = this.mouseDragged;
        do {
            oldHandler = currentHandler;
            MouseEventHandler newHandler = (MouseEventHandler)Delegate.Remove(oldHandler, value);
            currentHandler = Interlocked.CompareExchange(ref this.mouseDragged, newHandler, oldHandler);
        } while (currentHandler != oldHandler);
    }

    protected virtual void OnDragStarted(MouseEventArgs e) {
        this.mouseDragged?.Invoke(this, e);
    }
}
