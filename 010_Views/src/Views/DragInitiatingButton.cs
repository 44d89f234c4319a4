using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// A button that notifies its listeners when the user starts dragging it.
    /// </summary>
    internal class DragInitiatingButton : Button
    {
        #region Private Fields

        /// <summary>
        /// Start point of the drag.
        /// </summary>
        private Point? _startPoint;

        /// <summary>
        /// Handlers that are called when a drag has been initiated.
        /// </summary>
        private MouseEventHandler _dragMoved;

        #endregion Private Fields

        #region Public Constructors

        public DragInitiatingButton()
        {
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Records the start point when the left button is pressed on the button.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _startPoint = e.GetPosition(this);
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// OnMouseUp restores the button to a default state (no drag initiated).
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Releasing the button ends any pending drag, so a later move without a new press
            // never signals one.
            _startPoint = null;

            base.OnMouseUp(e);
        }

        /// <summary>
        /// OnMouseMove is called whenever a user has dragged on the button.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The start point must be set by a left press on this button and the pointer must move
            // past 20 device-independent units from it before the drag is signalled.
            if (e.LeftButton == MouseButtonState.Pressed && _startPoint.HasValue && WpfHelpers.IsDragBeyondThreshold(_startPoint.Value, e.GetPosition(this), 20d, 20d))
            {
                // Clearing the start point first means one press raises at most one drag
                // notification; another needs a new press.
                _startPoint = null;

                RaiseDragMoved(e);
            }

            base.OnMouseMove(e);
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Adds a handler that is called when a drag has been initiated.
        /// </summary>
        public void AddDragMoved(MouseEventHandler eventHandler)
        {
            MouseEventHandler old_handler, check_handler;

            old_handler = _dragMoved;

            // Lock-free add: the combined delegate is stored only if the field still holds the
            // value it was built from, otherwise the loop retries against the newer value.
            do
            {
                check_handler = old_handler;

                var value = (MouseEventHandler)Delegate.Combine(check_handler, eventHandler);

                old_handler = System.Threading.Interlocked.CompareExchange(ref _dragMoved, value, check_handler);
            }
            while (old_handler != check_handler);
        }

        /// <summary>
        /// Removes a handler that is called when a drag has been initiated.
        /// </summary>
        public void RemoveDragMoved(MouseEventHandler eventHandler)
        {
            MouseEventHandler old_handler, check_handler;

            old_handler = _dragMoved;

            // Same compare-and-swap retry as adding; removing a handler that is not present leaves
            // the list unchanged.
            do
            {
                check_handler = old_handler;

                var value = (MouseEventHandler)Delegate.Remove(check_handler, eventHandler);

                old_handler = System.Threading.Interlocked.CompareExchange(ref _dragMoved, value, check_handler);
            }
            while (old_handler != check_handler);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Called to mark that a drag has been initiated.
        /// </summary>
        protected virtual void RaiseDragMoved(MouseEventArgs e)
        {
            // Reads the field once, so a concurrent removal cannot cause a null call between the
            // check and the invoke.
            _dragMoved?.Invoke(this, e);
        }

        #endregion Protected Methods
    }
}
