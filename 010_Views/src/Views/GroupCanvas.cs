using Morph.Workflow.ModuleDiagram;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Extends Canvas control to report the extent of its group controls.
    /// </summary>
    internal sealed class GroupCanvas : Canvas
    {
        public GroupCanvas()
        {
            this.SnapsToDevicePixels = true;
            this.UseLayoutRounding = true;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var ret = base.MeasureOverride(availableSize);
            var children = this.InternalChildren.OfType<GroupControl>();
            if (children.Any())
            {
                // The extent is the furthest right and bottom edge of any group, so a group at
                // left 100 with width 50 gives a width of 150.
                // An unset (NaN) Canvas.Left or Top counts as 0, as Canvas places such a group at 0.
                var x = children.Max(t => t.FullExtentWidth + (double.IsNaN(Canvas.GetLeft(t)) ? 0.0 : Canvas.GetLeft(t)));
                var y = children.Max(t => t.FullExtentHeight + (double.IsNaN(Canvas.GetTop(t)) ? 0.0 : Canvas.GetTop(t)));
                // A NaN size falls back to zero.
                if (double.IsNaN(x))
                    x = 0;
                if (double.IsNaN(y))
                    y = 0;
                return new Size(x, y);
            }
            else
                return ret;
        }
    }
}
