/*
 * A styled check box that raises DragStarted once the left button, pressed over it, has moved far
 * enough. The press point is recorded in preview mouse-down, cleared on mouse-up and tested in
 * preview mouse-move. It is cleared again just before the event fires, so one press yields at most
 * one DragStarted.
 */
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Views
{
    internal sealed class DraggableCheckBox : System.Windows.Controls.CheckBox
    {
        private System.Nullable<System.Windows.Point> dragStartPoint;

        public DraggableCheckBox()
        {
            base.Style = (System.Windows.Style)base.FindResource(StringTable.GetString(548637090));
            base.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            base.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        }

        public void SetBackground(System.Windows.Media.Brush background)
        {
            // ApplyTemplate runs first so the named template part can be found even before the
            // control has been laid out. If that part is missing or not a Border, the background
            // is left as it was.
            base.ApplyTemplate();
            System.Windows.Controls.Border border = base.GetTemplateChild(StringTable.GetString(548572697)) as System.Windows.Controls.Border;
            if (border != null)
            {
                border.Background = background;
            }
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                dragStartPoint = new System.Nullable<System.Windows.Point>(e.GetPosition(this));
            }
        }

        protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clearing on release means moving later with the button held, but without a fresh
            // press over this control, cannot start a drag.
            dragStartPoint = default(System.Nullable<System.Windows.Point>);
        }

        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            // Both threshold arguments are 20. The press point and the current point are both
            // taken in this control's coordinates.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && dragStartPoint.HasValue && WpfHelpers.IsDragBeyondThreshold(dragStartPoint.Value, e.GetPosition(this), new System.Nullable<double>(20d), new System.Nullable<double>(20d)))
            {
                dragStartPoint = default(System.Nullable<System.Windows.Point>);
                OnDragStarted(e);
            }
        }

        public event System.Windows.Input.MouseEventHandler DragStarted;

        protected void OnDragStarted(System.Windows.Input.MouseEventArgs e)
        {
            DragStarted?.Invoke(this, e);
        }
    }
}
