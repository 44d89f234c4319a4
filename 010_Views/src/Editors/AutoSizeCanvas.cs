namespace Editors
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>A canvas that measures itself by the size of its children.</summary>
    internal class AutoSizeCanvas : Canvas
    {
        /// <summary>Initializes a new instance of the <see cref="AutoSizeCanvas"/> class.</summary>
        public AutoSizeCanvas()
        {
            this.SnapsToDevicePixels = true;
            this.UseLayoutRounding = true;
        }

        /// <summary>Occurs after the canvas has been rendered.</summary>
        public event ItemEventHandler Rendered;

        /// <summary>Measures the canvas by the largest child.</summary>
        /// <param name="constraint">The available size.</param>
        /// <returns>The desired size.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // The base measure must run so every child has a DesiredSize before the maxima are
            // read.
            base.MeasureOverride(constraint);
            var elements = this.InternalChildren.OfType<FrameworkElement>();
            // The size is that of the largest child in each direction, taken separately, and does
            // not include Canvas.Left or Top offsets; with no children it is 0 by 0.
            if (elements.Any())
            {
                double width = elements.Max(element => element.DesiredSize.Width);
                double height = elements.Max(element => element.DesiredSize.Height);
                return new Size(width, height);
            }

            return new Size(0, 0);
        }

        /// <summary>Renders the canvas and raises <see cref="Rendered"/>.</summary>
        /// <param name="drawingContext">The drawing context.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The handler is copied to a local first so it cannot become null between the check
            // and the call.
            var handler = this.Rendered;
            if (handler != null)
            {
                handler(this, new ItemEventArgs(drawingContext));
            }
        }
    }
}
