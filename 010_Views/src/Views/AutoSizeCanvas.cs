/*
 * Canvas that sizes itself to fit its visible children instead of reporting the zero size a plain
 * Canvas gives. The needed width and height come from each visible child's Left or Top plus its
 * desired size, unless MeasureEnabled is turned off, in which case the base Canvas measure is
 * returned unchanged. After normal rendering it raises Rendering with the same DrawingContext so
 * subscribers can draw on the canvas.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;

namespace Views
{
    internal class AutoSizeCanvas : Canvas
    {
        /// <summary>
        /// Defaults to true, so auto-sizing is on until a caller turns it off.
        /// </summary>
        private bool measureEnabled = true;

        public AutoSizeCanvas()
        {
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
        }

        public event ObjectEventHandler<DrawingContext> Rendering;

        public bool MeasureEnabled
        {
            get { return measureEnabled; }
            set { measureEnabled = value; }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The base measure runs first, even when auto-sizing is off, so every child's
            // DesiredSize is current before it is read below.
            var baseSize = base.MeasureOverride(constraint);
            if (!MeasureEnabled)
            {
                return baseSize;
            }

            // Hidden and Collapsed children are skipped, so a Hidden child does not widen the
            // canvas even though it still occupies layout space.
            var visibleChildren = InternalChildren.OfType<UIElement>().Where(child => child.Visibility == Visibility.Visible);
            if (!visibleChildren.Any())
            {
                // Max throws on an empty sequence, so the empty case returns zero size explicitly.
                return new Size(0d, 0d);
            }

            // An unset (NaN) Left or Top counts as 0, as Canvas places such a child at 0. For
            // example, children at Left 10 width 50 and Left 40 width 30 give width 70.
            var width = visibleChildren.Max(child => child.DesiredSize.Width + (double.IsNaN(GetLeft(child)) ? 0.0 : GetLeft(child)));
            var height = visibleChildren.Max(child => child.DesiredSize.Height + (double.IsNaN(GetTop(child)) ? 0.0 : GetTop(child)));
            // A NaN result falls back to 0 so the canvas never reports NaN as a desired size.
            if (double.IsNaN(width))
            {
                width = 0d;
            }
            if (double.IsNaN(height))
            {
                height = 0d;
            }
            return new Size(width, height);
        }

        public void AddChildren(UIElement[] elements)
        {
            foreach (var element in elements)
            {
                Children.Add(element);
            }
        }

        public void RemoveChildren(UIElement[] elements)
        {
            foreach (var element in elements)
            {
                Children.Remove(element);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Raised after base rendering, so anything a handler draws appears over the canvas
            // background.
            Rendering?.Invoke(this, new ObjectEventArgs<DrawingContext>(drawingContext));
        }
    }
}
