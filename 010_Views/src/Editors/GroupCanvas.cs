/*
 * A Canvas that, when it holds any GroupControl, reports as its desired size the furthest right
 * and bottom edges those groups reach, instead of the base Canvas measure.
 */
namespace Editors
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using Morph.ModuleDiagram;

    internal sealed class GroupCanvas : Canvas
    {
        public GroupCanvas()
        {
            this.SnapsToDevicePixels = true;
            this.UseLayoutRounding = true;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var p = base.MeasureOverride(availableSize);

            // Only GroupControl children count toward the size once at least one exists.
            var gcs = this.InternalChildren.OfType<GroupControl>();
            if (gcs.Any())
            {
                // A group with no Left or Top set counts as at 0, where Canvas places it.
                var w = gcs.Max(x => x.FullExtentWidth + (double.IsNaN(Canvas.GetLeft(x)) ? 0.0 : Canvas.GetLeft(x)));
                var h = gcs.Max(x => x.FullExtentHeight + (double.IsNaN(Canvas.GetTop(x)) ? 0.0 : Canvas.GetTop(x)));

                // A NaN size is reported as zero.
                if (double.IsNaN(w))
                {
                    w = 0;
                }
                if (double.IsNaN(h))
                {
                    h = 0;
                }

                // Groups at Left 50 with FullExtentWidth 200 and at Left 300 with width 100 give a
                // width of max(250, 400) = 400.
                return new Size(w, h);
            }

            // With no GroupControl children, the base Canvas measure is returned unchanged.
            return p;
        }
    }
}
