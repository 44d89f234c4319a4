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
                var x = children.Max(t => t.FullExtentWidth + Canvas.GetLeft(t));
                var y = children.Max(t => t.FullExtentHeight + Canvas.GetTop(t));
                // An unset Canvas.Left or Top is NaN and makes the maximum NaN, so the size falls
                // back to zero.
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
