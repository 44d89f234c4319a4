/*
 * Hosts workspace table controls on a canvas that sizes itself to them. With auto-size on,
 * measuring returns the far edge of the visible tables plus a 100-unit margin. With it off, the
 * margin is added to the base Canvas measure, which is zero. Rendering raises Rendered with the
 * same drawing context after the canvas's own drawing.
 */
namespace Views
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using Morph.Workflow.Workspace;

    internal sealed class WorkspaceCanvas : Canvas
    {
        #region Events
        public event ObjectEventHandler<DrawingContext> Rendered;
        #endregion

        #region Instance Variables
        /// <summary>
        /// Auto-size starts on; changing it does not itself invalidate layout.
        /// </summary>
        private bool isAdjustSize = true;
        #endregion

        #region Constructors
        public WorkspaceCanvas()
        {
        }
        #endregion

        #region Public Methods
        public bool GetAutoSize()
        {
            return this.isAdjustSize;
        }

        public void SetAutoSize(bool value)
        {
            this.isAdjustSize = value;
        }
        #endregion

        #region Protected Methods
        override protected Size MeasureOverride(Size size)
        {
            Size baseSize = base.MeasureOverride(size);

            if (this.GetAutoSize())
            {
                // Only visible FrameworkElements are considered; with none, the base size is
                // returned with no margin.
                var children = this.InternalChildren.OfType<FrameworkElement>()
                                                    .Where((c) =>
                                                    {
                                                        return c.Visibility == Visibility.Visible;
                                                    });

                if (CollectionUtil.IsEnumerableNullOrEmpty(children))
                {
                    return baseSize;
                }

                // Starting at zero means tables lying left of or above the origin never pull the
                // extent below zero.
                double maxX = 0.0F;

                double maxY = 0.0F;

                foreach (FrameworkElement c in children)
                {
                    // Only tables set the extent, so visible non-table children alone yield
                    // Size(100, 100).
                    if (c is WorkspaceTableControl)
                    {
                        double left = 0;

                        double top = 0;

                        // Position is the element's origin translated into canvas coordinates, and
                        // size is the last layout's ActualWidth and ActualHeight. A table at (40,
                        // 30) sized 200 by 150 gives right 240 and bottom 180, so the result is
                        // (340, 280) if it is the farthest.
                        Point p = c.TranslatePoint(new Point(), this);

                        left = p.X;

                        top = p.Y;

                        double right = c.ActualWidth + left;

                        double bottom = c.ActualHeight + top;

                        if (right > maxX)
                        {
                            maxX = right;
                        }

                        if (bottom > maxY)
                        {
                            maxY = bottom;
                        }
                    }
                }

                return new Size(maxX + 100, maxY + 100);
            }
            else
            {
                return new Size(baseSize.Width + 100, baseSize.Height + 100);
            }
        }
        #endregion

        #region Public Methods
        public void AddChildren(UIElement[] elements)
        {
            foreach (UIElement e in elements)
            {
                this.Children.Add(e);
            }
        }

        public void RemoveChildren(UIElement[] elements)
        {
            foreach (UIElement e in elements)
            {
                this.Children.Remove(e);
            }
        }
        #endregion

        #region Overrides
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Handlers draw after the base, so their output lies over the canvas background; with
            // no subscribers nothing is raised.
            this.Rendered?.Invoke(this, new ObjectEventArgs<DrawingContext>(drawingContext));
        }
        #endregion
    }
}
