/*
 * Grows its desired size to enclose every visible child plus a 100-unit margin, so a parent scroll
 * viewer can scroll to all content. Rendering lets subscribers draw onto the canvas's own
 * DrawingContext after the base rendering.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed class WorkspaceCanvas : Canvas
    {
        public event ObjectEventHandler<DrawingContext> Rendering;

        public WorkspaceCanvas()
        {
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            // Hidden and collapsed children do not count toward the extent.
            var children = InternalChildren.OfType<UIElement>().Where(d => d.Visibility == Visibility.Visible);

            // With no visible children, the base Canvas measure result is returned and no margin
            // is added.
            if (CollectionUtil.IsEnumerableNullOrEmpty(children))
            {
                return size;
            }

            double maxWidth = 0;
            double maxHeight = 0;

            foreach (var child in children)
            {
                // An unset (NaN) Left or Top counts as 0, as Canvas places such a child at 0.
                var width = child.DesiredSize.Width + (double.IsNaN(Canvas.GetLeft(child)) ? 0.0 : Canvas.GetLeft(child));
                double height = child.DesiredSize.Height + (double.IsNaN(Canvas.GetTop(child)) ? 0.0 : Canvas.GetTop(child));

                var workspaceTableControl = child as WorkspaceTableControl;
                // A selected table gets DerivedPin.Width of extra width, so room is reserved
                // beyond its edge.
                if (workspaceTableControl != null && workspaceTableControl.IsSelected)
                {
                    width += DerivedPin.Width;
                }

                if (width > maxWidth)
                {
                    maxWidth = width;
                }

                if (height > maxHeight)
                {
                    maxHeight = height;
                }
            }

            // The extent is the largest right and bottom edges plus 100, ignoring the constraint.
            // A child at Left 50 that is 200 wide gives width 250, then 350.
            return new Size(maxWidth + 100, maxHeight + 100);


        }

        public void AddChildren(UIElement[] elements)
        {
            foreach (UIElement value in elements)
            {
                Children.Add(value);
            }
        }

        public void RemoveChildren(UIElement[] elements)
        {
            foreach (UIElement value in elements)
            {
                Children.Remove(value);
            }
        }
        
 

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Subscribers draw after the base canvas renders, synchronously inside OnRender.
            if(Rendering != null) { Rendering(this, new ObjectEventArgs<DrawingContext>(dc)); } ;
        }
     }
}
