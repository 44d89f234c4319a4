namespace Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Check box that raises an event when the user starts dragging it.
    /// </summary>
    internal sealed class DragAwareCheckBox : CheckBox
    {
        private Point? mouseDownPos;

        /// <summary>
        /// FindResource throws if the template resource cannot be found up the tree, so the box
        /// must be created where that resource is in scope.
        /// </summary>
        public DragAwareCheckBox()
        {
            this.Template = (ControlTemplate)this.FindResource("CheckBoxControlTemplate1");
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Center;
        }

        public event MouseEventHandler DragStarted;

        /// <summary>
        /// Remembers the position where the left mouse button was pressed.
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // Only a left press arms a drag; other buttons leave any earlier position untouched.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.mouseDownPos = e.GetPosition(this);
            }
        }

        /// <summary>
        /// Forgets the remembered mouse down position.
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clearing on release means a press-release without enough movement never starts a
            // drag.
            this.mouseDownPos = null;
        }

        /// <summary>
        /// Called when [mouse move].
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            // A drag starts only while the left button is still down after an armed press and the
            // pointer has moved past the 20 by 20 threshold checked by IsDragBeyondThreshold.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed
                && this.mouseDownPos.HasValue
                && WpfHelpers.IsDragBeyondThreshold(this.mouseDownPos.Value, e.GetPosition(this), 20, 20))
            {
                // Disarms before raising so later moves in the same press do not raise DragStarted
                // again.
                this.mouseDownPos = null;
                this.OnDragStarted(e);
            }
        }

        /// <summary>
        /// Raises the <see cref="DragStarted" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs" /> instance containing the event data.</param>
        protected void OnDragStarted(System.Windows.Input.MouseEventArgs e)
        {
            if (this.DragStarted != null)
            {
                this.DragStarted.Invoke(this, e);
            }
        }
    }
}
