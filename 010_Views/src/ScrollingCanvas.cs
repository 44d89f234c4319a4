using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

/// <summary>
/// Canvas that renders a graph into a bitmap and supports scrolling through its samples.
/// </summary>
internal sealed class ScrollingCanvas : Canvas, IScrollInfo
{
    private bool _canVerticallyScroll = false;
    private bool _canHorizontallyScroll = false;
    private GraphCanvasRenderer _graphicsScaler;
    private Point _scrollOffset = new Point(0, 0);
    private Size _extentSize = new Size(0, 0);
    private Size _viewPort = new Size(0, 0);
    private RenderTargetBitmap _mainBitmap;
    private RenderTargetBitmap _displayBitmap;
    private readonly DispatcherTimer _scrollTimer;
    private int _scrollMode;
    private ScrollViewer _scroller;
    private HoverPopup _hoverPopup;
    private Grid _hoverGrid;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScrollingCanvas"/> class.
    /// </summary>
    public ScrollingCanvas():base()
    {
        InitializeHoverPopup();

        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
        TextOptions.SetTextRenderingMode(this, TextRenderingMode.Grayscale);
        TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);
        RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

        //Setup Timer
        _scrollTimer = ControlFactory.CreateTimer(100, false, _scrollTimer_Tick);
    }

    /// <summary>
    /// Gets the model.
    /// </summary>
    public GraphCanvasRenderer GetModel()
    {
        return this._graphicsScaler;
    }

    /// <summary>
    /// Sets the model.
    /// </summary>
    /// <param name="scaler">The model.</param>
    public void SetModel(GraphCanvasRenderer scaler)
    {
        this._graphicsScaler = scaler;
    }

    /// <summary>
    /// Gets the rendered bitmap.
    /// </summary>
    public RenderTargetBitmap GetRenderedBitmap()
    {
        return this._mainBitmap;
    }

    /// <summary>
    /// Sets the main bitmap.
    /// </summary>
    /// <param name="b">The bitmap.</param>
    private void SetMainBitmap(RenderTargetBitmap b)
    {
        this._mainBitmap = b;
    }

    /// <summary>
    /// Handles the Tick event of the _scrollTimer control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void _scrollTimer_Tick(object sender, EventArgs e)
    {
        // A zero mode means the pointer is inside the plot area, so a tick scrolls nothing; the
        // timer runs for the whole drag but only moves the view while the pointer is outside.
        if (_scrollMode == 0) return;

        // In a vertical graph the samples run along the X axis, so drag-scrolling moves the
        // horizontal offset, and the reverse in the other layout. Each tick moves one sample,
        // which is ten samples a second at the 100 ms interval.
        if (GetModel().IsVertical())
        {
            SetHorizontalOffset(HorizontalOffset + _scrollMode);
        }
        else
        {
            SetVerticalOffset(VerticalOffset + _scrollMode);
        }
    }

    /// <summary>
    /// Renders the model into the display bitmap.
    /// </summary>
    public void RenderToBitmap()
    {
        // A RenderTargetBitmap needs a size of at least one pixel, so an unlaid-out or collapsed
        // canvas returns without drawing.
        if (ActualWidth < 1 || ActualHeight < 1) return;

        InvalidateMeasure();

        // The extent and range are refreshed first so the model renders the sample range that
        // matches the current offset.
        UpdateView();

        // The size is truncated to whole pixels; for example an ActualWidth of 300.7 gives a 300
        // pixel bitmap, which OnRender stretches back over the full size.
        int w = (int)ActualWidth;
        int h = (int)ActualHeight;

        _displayBitmap = new RenderTargetBitmap(w, h, 96, 96,
                System.Windows.Media.PixelFormats.Pbgra32);

        GetModel().ArrangeLayout(new Size(w, h));
        
        DrawingVisual drawingVisual = new DrawingVisual();            
        using (DrawingContext dc = drawingVisual.RenderOpen())
        {
            GetModel().Render(dc);
        }

        _displayBitmap.Render(drawingVisual);
        // Freezing makes the bitmap read-only, so it can be kept and drawn in later render passes
        // without being copied.
        _displayBitmap.Freeze();

        //Set the to be used bitmap
        SetMainBitmap(_displayBitmap);

        //Trigger redraw
        InvalidateVisual();

    }

    /// <summary>
    /// When overridden in a derived class, participates in rendering operations that are directed by the layout system. The rendering instructions for this element are not used directly when this method is invoked, and are instead preserved for later asynchronous use by layout and drawing.
    /// </summary>
    /// <param name="drawingContext">The drawing instructions for a specific element. This context is provided to the layout system.</param>
    protected override void OnRender(DrawingContext drawingContext)
    {
        if (_displayBitmap != null && ActualWidth > 0 && ActualHeight > 0)
        {
            drawingContext.DrawImage(_displayBitmap, new Rect(0, 0, ActualWidth, ActualHeight));                          

        }

        // The cursor is drawn straight onto the context, outside the cached bitmap, so moving the
        // pointer during a drag only needs InvalidateVisual and not a new bitmap.
        if (Mouse.LeftButton == MouseButtonState.Pressed && IsMouseCaptured)
        {
            Point p = Mouse.GetPosition(this);
            GetModel().DrawCursor(drawingContext, p.X, p.Y);
        }                                                                   

        base.OnRender(drawingContext);
    }

    /// <summary>
    /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseMove"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
    /// </summary>
    /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs"/> that contains the event data.</param>
    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {
        // An inactive model or one with no samples gets no drag scrolling and no tooltip, and the
        // base handler is skipped as well.
        if (!GetModel().IsActive()) return;
        if (GetModel().GetSampleCount() == 0) return;

        var pos = e.GetPosition(this);

        if (e.LeftButton == MouseButtonState.Pressed && IsMouseCaptured)
        {
            int prevMode = _scrollMode;

            // The mode is -1 before the plot area, 1 after it and 0 inside it, measured on the
            // axis the samples run along.
            _scrollMode = 0;
            if (GetModel().IsVertical())
            {
                if (pos.X < GetModel().GetPlotArea().GetBounds().Left)
                {
                    _scrollMode = -1;
                }
                else if (pos.X > GetModel().GetPlotArea().GetBounds().Right)
                {
                    _scrollMode = 1;
                }
            }else
            {
                if (pos.Y < GetModel().GetPlotArea().GetBounds().Top)
                {
                    _scrollMode = -1;
                }
                else if (pos.Y > GetModel().GetPlotArea().GetBounds().Bottom)
                {
                    _scrollMode = 1;
                }
            }

            //Rerender if needed
            if (_scrollMode != prevMode)
            {
                RenderToBitmap();
            }

            // Inside the plot area only the drag cursor has moved, so a repaint of the cached
            // bitmap is enough.
            if (_scrollMode == 0)
            {
                InvalidateVisual();
            }
        }   
        ShowHoverTooltip(pos);
        
        base.OnMouseMove(e);
    }

    /// <summary>
    /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseLeftButtonDown"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
    /// </summary>
    /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs"/> that contains the event data.</param>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        // Capturing the mouse keeps move events coming when the pointer leaves the canvas, which
        // is how a drag past the edge reaches mode -1 or 1.
        CaptureMouse();
        _scrollTimer.Start();
        base.OnMouseLeftButtonDown(e);
    }

    /// <summary>
    /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseLeftButtonUp"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
    /// </summary>
    /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs"/> that contains the event data.</param>
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        ReleaseMouseCapture();
        _scrollTimer.Stop();
        // The mode is reset together with the timer stop, so a later press does not start with a
        // leftover direction.
        _scrollMode = 0;
        // The bitmap is drawn again so the drag cursor, which is only painted while the button is
        // held, goes away.
        RenderToBitmap();

        base.OnMouseLeftButtonUp(e);
    }

    /// <summary>
    /// Stops drag scrolling when the mouse capture is lost.
    /// </summary>
    /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs"/> that contains the event data.</param>
    protected override void OnLostMouseCapture(MouseEventArgs e)
    {
        _scrollTimer.Stop();
        _scrollMode = 0;
        InvalidateVisual();

        base.OnLostMouseCapture(e);
    }

    /// <summary>
    /// When implemented in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived class.
    /// </summary>
    /// <param name="constraint">The available size that parent elements can give to the child elements.</param>
    /// <returns>
    /// The size that this element determines it needs during layout, based on its calculations of child element sizes.
    /// </returns>
    protected override Size MeasureOverride(Size constraint)
    {

        // The viewport has to be known before the extent and the clamping below. CalculateView
        // keeps its old value when the plot area or the sample count is zero.
        CalculateView();

        CalculateExtend();

        //Change offset to stay within the bounds
        if (GetModel().IsVertical())
        {
            // When the whole extent fits in the viewport the offset goes back to zero. Otherwise
            // it is pulled back so the last page ends on the last sample.
            if (_viewPort.Width >= _extentSize.Width)
            {
                SetHorizontalOffset(0);
            }
            else if (_scrollOffset.X + _viewPort.Width > _extentSize.Width)
            {
                SetHorizontalOffset(_extentSize.Width - _viewPort.Width);
            }
        }
        else
        {
            if (_viewPort.Height >= _extentSize.Height)
            {
                SetVerticalOffset(0);
            }
            else if (_scrollOffset.Y + _viewPort.Height > _extentSize.Height)
            {
                SetVerticalOffset(_extentSize.Height - _viewPort.Height);
            }
        }

        //Calculate the view
        CalculateViewport();            

        return base.MeasureOverride(constraint);
        
    }

    /// <summary>
    /// Provides the behavior for the Arrange pass of layout.
    /// </summary>
    /// <param name="arrangeSize">The final area within the parent that this object should use to arrange itself and its children.</param>
    /// <returns>
    /// The actual size that is used after the element is arranged in layout.
    /// </returns>
    protected override Size ArrangeOverride(Size arrangeSize)
    {
        UpdateView();

        //Trigger the measure event of the scroll owner
        ScrollOwner.InvalidateScrollInfo();

        return base.ArrangeOverride(arrangeSize);
    }


    /// <summary>
    /// Gets a value indicating whether content can vertically scroll.
    /// </summary>
    /// <returns>true if content can vertically scroll; otherwise, false. The default value is false.
    /// </returns>
    public bool CanVerticallyScroll
    {
        get { return _canVerticallyScroll; }
        set { _canVerticallyScroll = value; }
    }

    /// <summary>
    /// Gets a value indicating whether content can horizontally scroll.
    /// </summary>
    /// <returns>true if content can horizontally scroll; otherwise, false. The default value is false.
    /// </returns>
    public bool CanHorizontallyScroll
    {
        get { return _canHorizontallyScroll; }
        set { _canHorizontallyScroll = value; }
    }

    /// <summary>
    /// Gets the horizontal size of the extent.
    /// </summary>
    /// <returns>The horizontal size of the extent.
    /// </returns>
    public double ExtentWidth
    {
        get { return _extentSize.Width; }
    }

    /// <summary>
    /// Gets the vertical size of the extent.
    /// </summary>
    /// <returns>The vertical size of the extent.
    /// </returns>
    public double ExtentHeight
    {
        get { return _extentSize.Height; }
    }

    /// <summary>
    /// Gets the horizontal size of the viewport for this content.
    /// </summary>
    /// <returns>The horizontal size of the viewport for this content.
    /// </returns>
    public double ViewportWidth
    {
        get { return _viewPort.Width; }
    }

    /// <summary>
    /// Gets the vertical size of the viewport for this content.
    /// </summary>
    /// <returns>The vertical size of the viewport for this content.
    /// </returns>
    public double ViewportHeight
    {
        get { return _viewPort.Height; }
    }

    /// <summary>
    /// Gets the horizontal offset of the scrolled content.
    /// </summary>
    /// <returns>The horizontal offset. This property has no default value.
    /// </returns>
    public double HorizontalOffset
    {
        get { return _scrollOffset.X; }
    }

    /// <summary>
    /// Gets the vertical offset of the scrolled content.
    /// </summary>
    /// <returns>The vertical offset of the scrolled content.
    /// </returns>
    public double VerticalOffset
    {
        get { return _scrollOffset.Y; }
    }

    /// <summary>
    /// When implemented in a derived class, gets or sets a <see cref="T:System.Windows.Controls.ScrollViewer"/> element that controls scrolling behavior.
    /// </summary>
    /// <returns>A <see cref="T:System.Windows.Controls.ScrollViewer"/> element that controls viewing and scrolling behavior.
    /// </returns>
    public ScrollViewer ScrollOwner
    {
        get { return _scroller; }
        set
        {
            if (_scroller != null)
            {
                _scroller.ScrollChanged -= Scroller_ScrollChanged;
            }
            _scroller = value;
            // The handler is removed from the previous owner before it is attached to the new one,
            // so each scroll causes a single redraw.
            _scroller.ScrollChanged += Scroller_ScrollChanged;
        }
    }

    private void Scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        RenderToBitmap();
    }

    /// <summary>
    /// When implemented in a derived class, forces content to scroll to a specific coordinate.
    /// </summary>
    /// <param name="offset">The position that the content scrolls to.</param>
    public void SetHorizontalOffset(double offset)
    {
        // An offset equal to the current one returns at once and causes no layout pass.
        if (_scrollOffset.X != offset)
        {
            // This keeps the offset in [0, extent - viewport]; for example with 1000 samples and a
            // 200-sample viewport, 950 becomes 800 and -5 becomes 0.
            if (offset < 0 || _viewPort.Width >= _extentSize.Width)
            {
                offset = 0;
            }
            else if (offset + _viewPort.Width > _extentSize.Width)
            {
                offset = _extentSize.Width - _viewPort.Width;
            }

            _scrollOffset.X = offset;

            InvalidateArrange();
            this.UpdateView();
        }
    }

    /// <summary>
    /// When implemented in a derived class, forces content to scroll to a specific coordinate.
    /// </summary>
    /// <param name="offset">The position that the content scrolls to.</param>
    public void SetVerticalOffset(double offset)
    {
        if (_scrollOffset.Y != offset)
        {
            if (offset < 0 || _viewPort.Height >= _extentSize.Height)
            {
                offset = 0;
            }
            else if (offset + _viewPort.Height > _extentSize.Height)
            {
                offset = _extentSize.Height - _viewPort.Height;
            }

            _scrollOffset.Y = offset;

            InvalidateArrange();
            this.UpdateView();
        }
    }

    /// <summary>
    /// When implemented in a derived class, scrolls down within content by one logical unit.
    /// </summary>
    public void LineDown()
    {
        if (CanVerticallyScroll)
        {
            SetVerticalOffset(VerticalOffset + 1);
        }
    }

    /// <summary>
    /// When implemented in a derived class, scrolls up within content by one logical unit.
    /// </summary>
    public void LineUp()
    {
        if (CanVerticallyScroll)
        {
            SetVerticalOffset(VerticalOffset - 1);
        }
    }

    /// <summary>
    /// When implemented in a derived class, scrolls left within content by one logical unit.
    /// </summary>
    public void LineLeft()
    {
        if (CanHorizontallyScroll)
        {
            SetHorizontalOffset(HorizontalOffset - 1);
        }
    }

    /// <summary>
    /// When implemented in a derived class, scrolls right within content by one logical unit.
    /// </summary>
    public void LineRight()
    {
        if (CanHorizontallyScroll)
        {
            SetHorizontalOffset(HorizontalOffset + 1);
        }
    }

    /// <summary>
    /// When implemented in a derived class, scrolls down within content after a user clicks the wheel button on a mouse.
    /// </summary>
    public void MouseWheelDown()
    {
        if (CanVerticallyScroll)
        {
            SetVerticalOffset(VerticalOffset + 5);
        }
    }

    /// <summary>
    /// When implemented in a derived class, scrolls up within content after a user clicks the wheel button on a mouse.
    /// </summary>
    public void MouseWheelUp()
    {
        if (CanVerticallyScroll)
        {
            SetVerticalOffset(VerticalOffset - 5);
        }
    }

    /// <summary>
    /// When implemented in a derived class, scrolls left within content after a user clicks the wheel button on a mouse.
    /// </summary>
    public void MouseWheelLeft()
    {
        if (CanHorizontallyScroll)
        {
            SetHorizontalOffset(HorizontalOffset - 5);
        }
    }

    /// <summary>
    /// When implemented in a derived class, scrolls right within content after a user clicks the wheel button on a mouse.
    /// </summary>
    public void MouseWheelRight()
    {
        if (CanHorizontallyScroll)
        {
            SetHorizontalOffset(HorizontalOffset + 5);
        }
    }

    /// <summary>
    /// When implemented in a derived class, scrolls down within content by one page.
    /// </summary>
    public void PageDown()
    {
        if (CanVerticallyScroll)
        {
            SetVerticalOffset(VerticalOffset + _viewPort.Height);
        }
    }

    /// <summary>
    /// When implemented in a derived class, scrolls up within content by one page.
    /// </summary>
    public void PageUp()
    {
        if (CanVerticallyScroll)
        {
            SetVerticalOffset(VerticalOffset - _viewPort.Height);
        }
    }

    /// <summary>
    /// When implemented in a derived class, scrolls left within content by one page.
    /// </summary>
    public void PageLeft()
    {
        if (CanHorizontallyScroll)
        {
            SetHorizontalOffset(HorizontalOffset - _viewPort.Width);
        }
    }

    /// <summary>
    /// When implemented in a derived class, scrolls right within content by one page.
    /// </summary>
    public void PageRight()
    {
        if (CanHorizontallyScroll)
        {
            SetHorizontalOffset(HorizontalOffset + _viewPort.Width);
        }
    }

    /// <summary>
    /// Returns the given rectangle unchanged.
    /// </summary>
    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
        // Bringing a child into view is not supported; the rectangle comes back unchanged and no
        // scrolling happens.
        return rectangle;
    }

    /// <summary>
    /// Recalculates the extent and the displayed range.
    /// </summary>
    private void UpdateView()
    {
        CalculateExtend();
        CalculateViewport();
    }

    /// <summary>
    /// Calculates the viewport size from the plot area.
    /// </summary>
    private void CalculateView()
    {
        if (GetModel().IsVertical())
        {
            if (GetModel().GetPlotArea().GetBounds().Width > 0 && GetModel().GetSampleCount() > 0)
            {
                // The viewport counts samples, not pixels: for example a 600 px plot area with a
                // scale factor of 4 shows Floor(150) = 150 samples.
                _viewPort = new Size(Math.Floor(GetModel().GetPlotArea().GetBounds().Width / GetModel().GetScaleFactor()), 0);
            }
        }
        else
        {
            if (GetModel().GetPlotArea().GetBounds().Height > 0 && GetModel().GetSampleCount() > 0)
            {
                _viewPort = new Size(0, Math.Floor(GetModel().GetPlotArea().GetBounds().Height / GetModel().GetScaleFactor()));
            }
        }
    }

    /// <summary>
    /// Calculates the extent from the sample count.
    /// </summary>
    private void CalculateExtend()
    {
        // The extent is the sample count on the scrolling axis; the other axis stays 0 and does
        // not scroll.
        _extentSize = GetModel().IsVertical() ? new Size(GetModel().GetSampleCount(), 0) : new Size(0, GetModel().GetSampleCount());
    }

    /// <summary>
    /// Updates the displayed range of the model.
    /// </summary>
    private void CalculateViewport()
    {
        // Only integer-step models get a moving window; any other model always shows every sample
        // from 0 to count - 1.
        if (GetModel().IsIntegerStep())
        {
            if (GetModel().IsVertical())
            {
                GetModel().SetPageSize((int)_viewPort.Width);
                this.GetModel().SetRangeMinimum((int)HorizontalOffset);
            }
            else
            {
                GetModel().SetPageSize((int)_viewPort.Height);
                this.GetModel().SetRangeMinimum((int)VerticalOffset);
            }

            // This is an inclusive range: for example an offset of 40 with a page of 150 gives 40
            // to 189, cut to count - 1 if that is smaller.
            GetModel().SetRangeMaximum(GetModel().GetRangeMinimum() + GetModel().GetPageSize() - 1);

            if (GetModel().GetRangeMaximum() > (GetModel().GetSampleCount() - 1))
            {
                GetModel().SetRangeMaximum(GetModel().GetSampleCount() - 1);
            }
        }
        else
        {
            this.GetModel().SetRangeMinimum(0);
            GetModel().SetRangeMaximum(GetModel().GetSampleCount() - 1);
        }
    }

    /// <summary>
    /// Creates the hover popup and its grid.
    /// </summary>        
    private void InitializeHoverPopup()
    {
        _hoverGrid = new Grid();
        WpfUtil.AddGridColumns(_hoverGrid, new GridLength[] { GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star) });
        _hoverPopup = new HoverPopup(this, _hoverGrid);
    }

    /// <summary>
    /// Shows the hover tooltip for the given position.
    /// </summary>
    /// <param name="position">The position.</param>
    private void ShowHoverTooltip(Point position)
    {
        var text = GetModel().GetTooltipEntries(position.X, position.Y);

        if (CollectionUtil.IsListNullOrEmpty(text))
        {
            _hoverPopup.IsOpen = false;
            return;
        }

        _hoverGrid.RowDefinitions.Clear();
        _hoverGrid.Children.Clear();

        foreach (var mhi in text)
        {
            _hoverGrid.RowDefinitions.Add(new RowDefinition());

            // A transparent colour means the entry has no swatch, and column 0 of that row stays
            // empty.
            if (mhi.Item2 != Colors.Transparent)
            {
                var trect = new System.Windows.Shapes.Rectangle();
                trect.Width = 16;
                trect.Height = 16;

                trect.Fill = new SolidColorBrush(Color.FromArgb(mhi.Item2.A, mhi.Item2.R, mhi.Item2.G, mhi.Item2.B));
                trect.StrokeThickness = 1;
                // FindResource throws if GlobalBorderBrush cannot be found from this element.
                trect.Stroke = (Brush)FindResource("GlobalBorderBrush");
                trect.RadiusX = 2.0;
                trect.RadiusY = 2.0;

                trect.Margin = new Thickness(2);

                WpfUtil.AddToGrid(trect, _hoverGrid, 0, _hoverGrid.RowDefinitions.Count - 1, 1, 1);
            }

            var tb = ControlFactory.CreateTextBlock(mhi.Item1, new Thickness(3), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null, null);
            tb.MaxWidth = 500;

            WpfUtil.AddToGrid(tb, _hoverGrid, 1, _hoverGrid.RowDefinitions.Count - 1, 1, 1);

            WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(mhi.Item3, new Thickness(3), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null), _hoverGrid, 2, _hoverGrid.RowDefinitions.Count - 1, 1, 1);

        }

        // The grid is rebuilt on every mouse move. The layout is updated before the popup opens so
        // its size fits the new rows.
        _hoverPopup.UpdateLayout();

        // The 10 px offset keeps the popup away from the pointer so it does not cover the point
        // being hovered.
        _hoverPopup.HorizontalOffset = position.X + 10;
        _hoverPopup.VerticalOffset = position.Y + 10;
        _hoverPopup.IsOpen = true;
    }
}
