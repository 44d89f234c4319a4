/*
 * A Canvas that reports a desired size large enough to hold its positioned children, where the
 * base Canvas asks for no space, and that raises Rendered after drawing itself.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views {

    internal class PositionedCanvas : Canvas {

        public PositionedCanvas() {
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
        }

        protected override Size MeasureOverride(Size constraint) {

            // The base call measures each child and fills the DesiredSize values read below. Its
            // own result is discarded.
            base.MeasureOverride(constraint);

            // Children that are not FrameworkElements play no part in the size.
            var children = InternalChildren.OfType<FrameworkElement>();
            if (children.Any()) {
                // A child reaches its Left offset plus its desired width. An unset Left is NaN and
                // counts as 0, so a child 40 wide at Left 100 needs a width of 140.
                double width = children.Max(e => e.DesiredSize.Width + OffsetOrZero((double)e.GetValue(LeftProperty)));
                double height = children.Max(e => e.DesiredSize.Height + OffsetOrZero((double)e.GetValue(TopProperty)));
                return new Size(width, height);
            }

            return new Size(0d, 0d);

        }

        private static double OffsetOrZero(double offset) {
            return double.IsNaN(offset) ? 0d : offset;
        }

        protected override void OnRender(DrawingContext drawingContext) {
            base.OnRender(drawingContext);
            Rendered?.Invoke(this, new RenderEventArgs(drawingContext));
        }

        public event RenderHandler Rendered;

    }
}
