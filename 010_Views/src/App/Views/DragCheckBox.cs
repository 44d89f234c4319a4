/*
 * A check box that raises DragStarted once the left button has been pressed on it and the pointer
 * then moves far enough, judged by IsBigMouseMove with 20-unit limits. The press point is stored
 * on mouse down and cleared on mouse up or when the drag fires, so each press raises at most one
 * DragStarted.
 */
namespace App.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    internal sealed class DragCheckBox : CheckBox
    {
        private Point? dragStartPoint;

        public DragCheckBox()
        {
            // FindResource throws if the template key cannot be resolved from this control's
            // resources.
            this.Template = (ControlTemplate)this.FindResource(StringResources.bcp(1620375763));
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Center;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.dragStartPoint = e.GetPosition(this);
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            this.dragStartPoint = null;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if(this.dragStartPoint != null && Morph.Util.ControlsUtil.IsBigMouseMove(this.dragStartPoint.Value, e.GetPosition(this), 20d, 20d))
                {
                    // Cleared before raising the event, so further moves during the same press do
                    // not start a second drag.
                    this.dragStartPoint = null;
                    this.OnDragStarted(e);
                }
            }
        }

        public event MouseEventHandler DragStarted;

        protected void OnDragStarted(MouseEventArgs e)
        {
            this.DragStarted?.Invoke(this, e);
        }
    }
}
