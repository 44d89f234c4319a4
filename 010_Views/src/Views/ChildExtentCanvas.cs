/*
 * A Canvas that reports as its desired size the smallest box reaching the far edge of every
 * FrameworkElement child at its Left/Top offset, so a parent sees the real extent of the content.
 * After its own rendering it raises ObjectRendered with the same DrawingContext, so subscribers
 * can draw on top.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;

namespace Views
{
    // Simple canvas derivative that can exactly measure its contents.
    internal class ChildExtentCanvas : Canvas
    {
        public ChildExtentCanvas()
        {
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
        }

        protected override Size MeasureOverride(Size size)
        {
            // The base call measures each child, so the DesiredSize values read below are current.
            base.MeasureOverride(size);

            var children = InternalChildren.OfType<FrameworkElement>();
            if (children.Any())
            {
                // An unset Canvas.Left reads as NaN; it counts as 0, where Canvas places such a child.
                var x = children.Max(c => c.DesiredSize.Width + OffsetOrZero((double)c.GetValue(Canvas.LeftProperty)));
                // Example: a child 40 high at Top 10 needs 50, and one 30 high at Top 25 needs 55,
                // so the height is 55.
                var y = children.Max(c => c.DesiredSize.Height + OffsetOrZero((double)c.GetValue(Canvas.TopProperty)));

                return new Size(x, y);
            }

            return new Size(0, 0);
        }

        private static double OffsetOrZero(double offset)
        {
            return double.IsNaN(offset) ? 0d : offset;
        }

        public event ObjectEventHandler ObjectRendered;

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // The event is raised only when at least one handler is attached.
            if (ObjectRendered != null)
            {
                ObjectRendered(this, new ObjectEventArgs(drawingContext));
            }
        }
    }
}
