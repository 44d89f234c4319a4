using Morph.CSContracts;
using Morph.Workflow.Workspace;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Views;
/// <summary>
/// A Canvas that can size itself to the tables it holds and
/// reports when it is rendered.
/// </summary>
internal sealed class WorkspaceCanvas : System.Windows.Controls.Canvas
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public WorkspaceCanvas()
        : base()
    {

    }

    /// <summary>
    /// Is the size of the canvas worked out from the visible
    /// table controls it holds?
    /// </summary>
    /// <returns></returns>
    public bool IsAutoSizeEnabled()
    {
        // This flag is true by default, so auto-size is on unless SetAutoSizeEnabled(false) is
        // called.
        return _hasTransparentBackground;
    }

    /// <summary>
    /// Turns sizing from the visible table controls on or off.
    /// </summary>
    /// <param name="value"></param>
    public void SetAutoSizeEnabled(bool value)
    {
        _hasTransparentBackground = value;
    }

    /// <summary>
    /// Override the method that decides the dimensions of
    /// the canvas.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        // The base measure still runs first, so every child is measured even when auto-size then
        // ignores the result.
        Size sizeFromChildren = base.MeasureOverride(availableSize);

        if (IsAutoSizeEnabled())
        {
            IEnumerable<FrameworkElement> elementsWithPositions =
                InternalChildren.OfType<FrameworkElement>()
                    .Where(b => b.Visibility == Visibility.Visible);

            // With no visible children the base size is returned without the 100 margin that both
            // other paths add.
            if (Util.CollectionUtil.IsEnumerableNullOrEmpty(elementsWithPositions))
            {
                return sizeFromChildren;
            }

            double maxX = 0;
            double maxY = 0;
            foreach (FrameworkElement element in elementsWithPositions)
            {
                // Only table controls count toward the extent; other visible children are measured
                // but do not widen the canvas.
                if (element is WorkspaceTableControl)
                {
                    // The position comes from the element's layout relative to this canvas, so it
                    // reflects the last arrange pass, not the one in progress.
                    Point positionInParent =
                        element.TranslatePoint(
                            new Point(0, 0), this);
                    double newX =
                        positionInParent.X;
                    double newY =
                        positionInParent.Y;

                    // ActualWidth and ActualHeight are zero before a table is first laid out, so a
                    // new table adds only its position.
                    double x2 =
                        element.ActualWidth + newX;
                    double y2 =
                        element.ActualHeight + newY;

                    if (x2 > maxX)
                    {
                        maxX = x2;
                    }
                    if (y2 > maxY)
                    {
                        maxY = y2;
                    }
                }
            }

            // Adds 100 beyond the furthest table edge; for example, tables ending at 400,250 give
            // a size of 500,350.
            return new Size(
                maxX + 100, maxY + 100);
        }

        // With auto-size off the base size, usually 0,0 for a Canvas, also gets 100 added on each
        // side.
        return new Size(
            sizeFromChildren.Width + 100,
            sizeFromChildren.Height + 100);
    }

    /// <summary>
    /// Adds visual elements to the canvas.
    /// </summary>
    /// <param name="children">
    /// The visual elements to add to the canvas.
    /// </param>
    public void AddChildren(
        UIElement[] children)
    {
        foreach (var child in children)
        {
            Children.Add(child);
        }
    }

    /// <summary>
    /// Remove visual elements from the canvas.
    /// </summary>
    /// <param name="children">
    /// The visual elements to remove from the canvas.
    /// </param>
    public void RemoveChildren(
        UIElement[] children)
    {
        foreach (var child in children)
        {
            Children.Remove(child);
        }
    }

    /// <summary>
    /// Raised when the canvas is rendered. It gives the subscriber
    /// a handle to the rendering context.
    /// </summary>
    public event ObjectEventHandler<DrawingContext> Rendered
    {
        add
        {
            _onRender += value;
        }
        remove
        {
            _onRender -= value;
        }
    }

    /// <summary>
    /// Raises the canvas rendering event.
    /// </summary>
    protected override void OnRender(DrawingContext context)
    {
        base.OnRender(context);
        // Runs after the base drawing so subscribers draw on top of the canvas background.
        _onRender?.Invoke(
            this,
            new ObjectEventArgs<DrawingContext>(
                context));
    }

    bool _hasTransparentBackground = true;
    private ObjectEventHandler<DrawingContext>? _onRender = null;
}
