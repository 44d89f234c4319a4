/*
 * A canvas that, when auto-size is on, reports a measured size large enough to enclose every
 * visible child plus a 100-unit margin on the right and bottom. When auto-size is off, it only
 * adds the same margin to the base measurement. It also exposes a Rendered event, raised from
 * OnRender after the base drawing, so subscribers can draw with the canvas's drawing context. That
 * drawing belongs to the canvas's own visual, which WPF renders beneath its children.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ActionViews
{
    internal sealed class AutoSizeCanvas : Canvas
    {
        //-----------------------------------------------------------
        // PRIVATE MEMBERS
        //-----------------------------------------------------------
        private ObjectEventHandler<DrawingContext>? _objectEventHandlerDrawingContext = null;
        /// <summary>
        /// On by default; SetAutoSizeEnabled(false) switches MeasureOverride to the plain padded
        /// branch.
        /// </summary>
        private bool _shiftInnerElementsToVisibleUnclippedRegion = true;

        //-----------------------------------------------------------
        // CONSTRUCTOR
        //-----------------------------------------------------------
        public AutoSizeCanvas() : base() { }

        //-----------------------------------------------------------
        // PUBLIC METHODS
        //-----------------------------------------------------------
        public bool GetAutoSizeEnabled()
        {
            return _shiftInnerElementsToVisibleUnclippedRegion;
        }

        public void SetAutoSizeEnabled(bool b)
        {
            _shiftInnerElementsToVisibleUnclippedRegion = b;
        }

        //-----------------------------------------------------------
        // PROTECTED METHODS
        //-----------------------------------------------------------
        protected override Size MeasureOverride(Size availableSize)
        {
            // Canvas's base measure still measures the children, but it reports an empty size
            // regardless of where they sit.
            var sizeCanvas = base.MeasureOverride(availableSize);

            if (GetAutoSizeEnabled())
            {
                // Only visible FrameworkElements count; hidden, collapsed and non-FrameworkElement
                // children do not widen the extent.
                var visibleChildren = InternalChildren.OfType<FrameworkElement>().Where(c => c.Visibility == Visibility.Visible);
                if (CollectionUtil.IsEnumerableNullOrEmpty(visibleChildren))
                {
                    return sizeCanvas;
                }

                // Starting at zero means children at negative positions never shrink the result
                // below the margin.
                double canvasWidth = 0.0, canvasHeight = 0.0;
                foreach (var child in visibleChildren)
                {
                    double translatedLeft, translatedTop;
                    // TranslatePoint gives the child's top-left in canvas coordinates, including
                    // Canvas.Left/Top and any transforms.
                    var translatedTopLeft = child.TranslatePoint(new Point(0.0, 0.0), this);
                    translatedLeft = translatedTopLeft.X;
                    translatedTop = translatedTopLeft.Y;

                    // ActualWidth and ActualHeight come from the last layout pass, so a child's
                    // new size shows up in the extent one pass later.
                    double candidateRight = child.ActualWidth + translatedLeft;
                    double candidateBottom = child.ActualHeight + translatedTop;
                    if (candidateRight > canvasWidth)
                    {
                        canvasWidth = candidateRight;
                    }
                    if (candidateBottom > canvasHeight)
                    {
                        canvasHeight = candidateBottom;
                    }
                }

                // Example: the farthest child at (40, 30) with a 200x50 size gives right 240 and
                // bottom 80, so the canvas asks for 340x180.
                return new Size(canvasWidth + 100, canvasHeight + 100);
            }
            else
            {
                // With auto-size off, the base result is padded by the same 100 units.
                return new Size(sizeCanvas.Width + 100, sizeCanvas.Height + 100);
            }
        }

        public void AddChildren(params UIElement[] children)
        {
            foreach (UIElement child in children)
            {
                Children.Add(child);
            }
        }

        public void RemoveChildren(params UIElement[] children)
        {
            foreach (UIElement child in children)
            {
                Children.Remove(child);
            }
        }

        public event ObjectEventHandler<DrawingContext> Rendered
        {
            add { _objectEventHandlerDrawingContext += value; }
            remove { _objectEventHandlerDrawingContext -= value; }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The handler stays null until something subscribes to Rendered.
            if (_objectEventHandlerDrawingContext != null)
            {
                _objectEventHandlerDrawingContext(this, new ObjectEventArgs<DrawingContext>(drawingContext));
            }
        }
    }
}
