/*
 * A button that turns a left-button press followed by a large enough pointer move into a single
 * drag-started notification. The press point is shared between the mouse handlers: a press records
 * it, a release clears it, and a move checks it against the current position. Handlers live in one
 * delegate field that is updated with compare-and-swap loops.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#pragma warning disable 1591

namespace Editors
{
    /// <summary>
    /// DragStartButton
    /// </summary>
    internal class DragStartButton : Button
    {
        /// <summary>
        /// Null while no press is pending; clearing it when a drag fires means each press raises at
        /// most one drag-started call.
        /// </summary>
        private Point? dragStart;

        private MouseEventHandler dragStarted;

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.dragStart = e.GetPosition(this);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            this.dragStart = null;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && this.dragStart.HasValue
                && Morph.Util.ControlsUtil.IsBigMouseMove(this.dragStart.Value, e.GetPosition(this), 20d, 20d))
            {
                this.dragStart = null;
                this.OnDragStarted(e);
            }
        }

        public void AddDragStartedHandler(MouseEventHandler handler)
        {
            // Delegate.Combine returns a new delegate, so the loop retries until no other thread
            // has replaced the field between the read and the exchange.
            MouseEventHandler seen = this.dragStarted;
            MouseEventHandler expected;
            do
            {
                expected = seen;
                MouseEventHandler updated = (MouseEventHandler)System.Delegate.Combine(expected, handler);
                seen = Interlocked.CompareExchange(ref this.dragStarted, updated, expected);
            }
            while (seen != expected);
        }

        public void RemoveDragStartedHandler(MouseEventHandler handler)
        {
            MouseEventHandler seen = this.dragStarted;
            MouseEventHandler expected;
            do
            {
                expected = seen;
                MouseEventHandler updated = (MouseEventHandler)System.Delegate.Remove(expected, handler);
                seen = Interlocked.CompareExchange(ref this.dragStarted, updated, expected);
            }
            while (seen != expected);
        }

        protected virtual void OnDragStarted(MouseEventArgs e)
        {
            // The null-conditional call reads the field once, so it invokes the snapshot taken at
            // that moment.
            this.dragStarted?.Invoke(this, e);
        }
    }
}

#pragma warning restore 1591
