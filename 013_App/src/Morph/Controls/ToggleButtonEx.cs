/*
 * A toggle button that, while the left button is held, checks itself and raises BigMouseMove once
 * per press when the pointer has moved far enough by ControlsUtil.IsBigMouseMove; releasing resets
 * tracking.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Morph.CSContracts.Util;
using Morph.Util;

namespace Morph.Controls
{
    internal abstract class ToggleButtonEx : ToggleButton
    {
        public event MouseEventHandler BigMouseMove;

        protected virtual void OnBigMouseMove(MouseEventArgs e)
        {
            BigMouseMove?.Invoke(this, e);
        }

        private Point? _ptStartMove = null;

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                _ptStartMove = e.GetPosition(this);

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            _ptStartMove = null;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if ((e.LeftButton == MouseButtonState.Pressed) && (_ptStartMove != null))
            {
                if (Morph.Util.ControlsUtil.IsBigMouseMove(e.GetPosition(this), _ptStartMove.Value))
                {
                    // Clearing the start point makes the event fire only once per press.
                    _ptStartMove = null;
                    IsChecked = true;
                    OnBigMouseMove(e);
                }
            }

            // Every mouse move is marked handled and base.OnMouseMove is not called, so ancestors
            // see no bubbling MouseMove from this button.
            e.Handled = true;
        }
    }
}
