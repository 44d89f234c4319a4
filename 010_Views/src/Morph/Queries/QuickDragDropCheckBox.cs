using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Morph.Queries
{
    /// <summary>
    /// The include check box of a column in the query builder's columns list: a check box (its Tag holds the
    /// QueryBuilderItem) that raises BigMouseMove when the mouse, pressed on it, has moved far enough to start
    /// dragging the column, as the other drag sources of the desktop do.
    /// </summary>
    internal class QuickDragDropCheckBox : CheckBox
    {
        /// <summary>
        /// How far (in both directions) the pressed mouse must move before a drag starts.
        /// </summary>
        public const int BigMouseMoveDelta = 20;

        private Point? _ptStartMove;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _ptStartMove = e.GetPosition(this);
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            _ptStartMove = null;
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed && _ptStartMove.HasValue &&
                Morph.Util.ControlsUtil.IsBigMouseMove(_ptStartMove.Value, e.GetPosition(this), BigMouseMoveDelta, BigMouseMoveDelta))
            {
                // Cleared before raising, so that the modal drag a handler starts cannot raise it again.
                _ptStartMove = null;
                OnBigMouseMove(e);
            }
        }

        protected virtual void OnBigMouseMove(MouseEventArgs e)
        {
            BigMouseMove?.Invoke(this, e);
        }

        public event MouseEventHandler BigMouseMove;
    }
}
