/*
 * Draws a drag grip whose icon colour, cursor and background show its state. Mouse enter shows the
 * drag cursor with a black icon, a left press turns the icon blue with the dragging cursor, moving
 * with the left button down raises DragMoved, and release sets a dark gray icon. The control moves
 * nothing itself; owners subscribe to DragMoved and act on the forwarded mouse arguments. The
 * public Apply methods let owners restyle the grip from outside.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph;


namespace Views
{
    /// <summary>
    /// Interaction logic for DragHandle.xaml
    /// </summary>
    internal sealed partial class DragHandle : UserControl
    {
        #region CONSTRUCTORS

        public DragHandle()
        {
            InitializeComponent();
        }

        #endregion

        #region STYLES

        public void ApplyNormalStyle()
        {
            this.DragIcon.Fill = Brushes.Gray;
            this.DragIcon.Stroke = Brushes.Gray;
            this.HandleBorder.Background = (Brush)this.FindResource("PanelBackground");
        }

        /// <summary>
        /// Unlike the normal style, the background uses WindowBackground.
        /// </summary>
        public void ApplyReleasedStyle()
        {
            this.HandleBorder.Background = (Brush)this.FindResource("WindowBackground");
            this.DragIcon.Fill = Brushes.Gray;
            this.DragIcon.Stroke = Brushes.Gray;
        }

        /// <summary>
        /// Changes only the background and leaves the icon colour as it is.
        /// </summary>
        public void ApplyHoverBackground()
        {
            this.HandleBorder.Background = (Brush)this.FindResource("PanelHoverBackground");
        }

        public void ApplyActiveStyle()
        {
            this.DragIcon.Fill = Brushes.Blue;
            this.DragIcon.Stroke = Brushes.Blue;
            this.HandleBorder.Background = (Brush)this.FindResource("PanelHoverBackground");
        }

        /// <summary>
        /// Sets the same icon colour and background as ApplyNormalStyle.
        /// </summary>
        public void ResetStyle()
        {
            this.DragIcon.Fill = Brushes.Gray;
            this.DragIcon.Stroke = Brushes.Gray;
            this.HandleBorder.Background = (Brush)this.FindResource("PanelBackground");
        }

        public void ApplyGrayIcon()
        {
            this.DragIcon.Fill = Brushes.Gray;
            this.DragIcon.Stroke = Brushes.Gray;
        }

        private void ShowDragCursor()
        {
            this.HandleBorder.Cursor = Global.DragCursor;
            this.DragIcon.Fill = Brushes.Black;
            this.DragIcon.Stroke = Brushes.Black;
        }

        private void ShowIdleIcon()
        {
            this.DragIcon.Fill = Brushes.Gray;
            this.DragIcon.Stroke = Brushes.Gray;
        }

        #endregion

        #region EVENT HANDLERS

        private void Element_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ShowDragCursor();
        }

        private void Element_MouseLeave(object sender, MouseEventArgs e)
        {
            // Only the icon returns to gray; the border keeps the cursor set on enter.
            this.ShowIdleIcon();
        }

        private void Element_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragIcon.Fill = Brushes.Blue;
                this.DragIcon.Stroke = Brushes.Blue;
                this.HandleBorder.Cursor = Global.DraggingCursor;
                // Marking the press handled stops it routing further up the element tree.
                e.Handled = true;
            }
        }

        private void Element_MouseMove(object sender, MouseEventArgs e)
        {
            // The button state is checked on each move, so DragMoved fires for every move made
            // with the left button held, not only after a press on this control.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.RaiseDragMoved(e);
                e.Handled = true;
            }
        }

        private void Element_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.HandleBorder.Cursor = Global.DragCursor;
            this.DragIcon.Fill = Brushes.DarkGray;
            this.DragIcon.Stroke = Brushes.DarkGray;
            e.Handled = true;
        }

        #endregion

        #region EVENTS

        public event MouseEventHandler DragMoved;

        protected void RaiseDragMoved(MouseEventArgs e)
        {
            this.DragMoved?.Invoke(this, e);
        }

        #endregion
    }
}
