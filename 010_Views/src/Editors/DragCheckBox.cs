/*
 * A check box that raises DragDetected once, when the left button pressed over it moves far enough
 * while still held. A left press stores its point in dragStart, and each move compares that point
 * with the current one through IsBigMouseMove with 20 and 20. On a big move dragStart is cleared
 * before the event is raised, so one press raises it at most once.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls;

namespace Editors
{
    internal sealed class DragCheckBox : CheckBox
    {
        public DragCheckBox()
        {
            Template = (ControlTemplate)FindResource(LocalizedStrings.mal(977494405));
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// Null means no press is being tracked.
        /// </summary>
        private Point? dragStart = null;

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs d)
        {
            base.OnPreviewMouseDown(d);
            if (d.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                dragStart = d.GetPosition(this);
            }
        }

        protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs d)
        {
            // Releasing any button ends tracking for this press, so a later move without a new
            // press raises nothing.
            dragStart = null;
        }

        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs d)
        {
            base.OnPreviewMouseMove(d);
            if (d.LeftButton == System.Windows.Input.MouseButtonState.Pressed && dragStart != null)
            {
                if (Morph.Util.ControlsUtil.IsBigMouseMove(dragStart.Value, d.GetPosition(this), 20, 20))
                {
                    dragStart = null;
                    OnDragDetected(d);
                }
            }
        }

        public event System.Windows.Input.MouseEventHandler DragDetected;

        protected void OnDragDetected(System.Windows.Input.MouseEventArgs d)
        {
            DragDetected?.Invoke(this, d);
        }
    }
}
